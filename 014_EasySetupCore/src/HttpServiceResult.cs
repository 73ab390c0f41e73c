/*
 * HTTP download outcomes; Success is 0, the default, since no values are explicit.
 */
namespace EasySetup.Core
{
    public enum HttpServiceResult
    {
        Success,
        Canceled,
        FailedToDownload,
        FailedToFileStore
    }
}
