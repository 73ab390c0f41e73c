/*
 * Request outcome with a single failure kind, ConnectionFailure; None (1) means success.
 */
namespace EasySetup.Core.CooperationSystem
{
    public enum SupportModelRequestError
    {
        Undefined = 0,
        None = 1,

        ConnectionFailure = 2
    }
}
