/*
 * Download outcomes; the first member, Undefined, is zero, so Success is 1, not zero.
 */
namespace EasySetup.Core.PackageControl
{
    public enum DownloadErrorType
    {
        Undefined,
        Success,
        FailedToDownload,
        InsufficientDiskSpace,
        Canceled
    }
}
