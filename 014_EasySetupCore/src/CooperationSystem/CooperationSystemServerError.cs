/*
 * Server error kinds; None (1) is success, distinct from Undefined (0).
 */
namespace EasySetup.Core.CooperationSystem
{
    public enum CooperationSystemServerError
    {
        Undefined = 0,
        None = 1,
        UnsupportedRegion = 2,
        UnsupportedOS = 3
    }
}
