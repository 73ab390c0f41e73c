/*
 * Web request outcome: None (1) for no error, Timeout (2), and Undefined (0).
 */
namespace EasySetup.Core
{
    public enum WebRequestError
    {
        Undefined = 0,
        None = 1,
        Timeout = 2
    }
}
