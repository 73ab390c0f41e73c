/*
 * Immutable outcome of a download: an error type plus optional HTTP error details, both fixed by
 * the constructor.
 */
namespace EasySetup.Core.PackageControl
{
    public class DownloadResult
    {
        /// <summary>リターンコード</summary>
        public DownloadErrorType ErrorType { get; }

        /// <summary>HTTP通信でのエラー情報</summary>
        public HttpProgress HttpProgress { get; }

        public DownloadResult(DownloadErrorType errorType, HttpProgress? httpProgress = null)
        {
            this.ErrorType = errorType;
            this.HttpProgress = httpProgress;
        }
    }
}
