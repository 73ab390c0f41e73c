/*
 * Turns an icon URL into a local file path. A static URL-to-path map is shared by every instance
 * of the service. GetIconAsync first looks the URL up in that map and returns the stored path on a
 * hit. Otherwise it downloads the file into the DeviceIcon folder that the constructor creates,
 * and records the path only when the download succeeds. A failed download comes back as a result
 * whose IconPath is null. The file name is the last segment of the URL path, so two URLs ending in
 * the same segment are written to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EasySetup.Core.Log;

namespace EasySetup.Core.CooperationSystem
{
    /// <summary>
    /// デバイスアイコンリクエストサービスクラス
    /// </summary>
    public class DeviceIconRequestService
    {
        /// <summary>
        /// 一時ファイル保存ディレクトリ名
        /// </summary>
        private static readonly string TMP_DIRECTORY_NAME = "DeviceIcon";

        /// <summary>
        /// ダウンロード済みのアイコンURLとファイルの情報
        /// </summary>
        private static Dictionary<string, string> downloadedIconInfo = new Dictionary<string, string>();

        // 保存ディレクトリパス
        private string saveDirectoryPath;

        /// <summary>
        /// DeviceIconRequestServiceを生成
        /// </summary>
        public DeviceIconRequestService()
        {
            // 保存ディレクトリをアイコン用ディレクトリの配下で作成
            this.saveDirectoryPath = Path.Combine(DirectoryManager.DeviceIconCurrentDirectoryPath, TMP_DIRECTORY_NAME);
            // CreateDirectory does nothing when the folder already exists, so building several
            // services in a row does not fail. The folder must exist before any download writes
            // into it.
            Directory.CreateDirectory(this.saveDirectoryPath);
        }

        /// <summary>
        /// アイコンを非同期取得
        /// </summary>
        /// <param name="url">アイコンのURL</param>
        /// <returns>アイコン取得結果</returns>
        public async Task<DeviceIconRequestResult> GetIconAsync(string url)
        {
            // The map is keyed by the exact URL string. A hit skips the network and reuses the
            // path stored by an earlier successful download.
            if (downloadedIconInfo.ContainsKey(url))
            {
                DebugLog.WriteLog("Device icon selected from cache data.", DebugLog.LogTypeTrace);
                return new DeviceIconRequestResult(url, downloadedIconInfo[url]);
            }

            // Example: for a URL whose path is /icons/a.png, Segments.Last() is "a.png", so the
            // file goes to saveDirectoryPath\a.png. new Uri throws on a relative or malformed URL
            // before any download starts.
            var filePath = Path.Combine(saveDirectoryPath, new Uri(url).Segments.Last());

            // Nothing here cancels the token source; it only supplies the token that
            // DownloadToFile takes. The empty lambda discards progress reports.
            using (CancellationTokenSource cts = new CancellationTokenSource())
            using (var req = await new HttpService(HttpService.CreateDefaultProxy()).DownloadToFile(url, (p) => { }, cts.Token, filePath))
            {
                if (req.Result == HttpServiceResult.Success)
                {
                    // Only a Success result enters the cache, so a URL that failed is tried again
                    // on the next call.
                    downloadedIconInfo[url] = filePath;
                    return new DeviceIconRequestResult(url, filePath);
                }

                // IconPath stays null on failure, and that field is how a caller tells success
                // from failure.
                return new DeviceIconRequestResult(url);
            }
        }
    }

    /// <summary>
    /// デバイスアイコンリクエスト取得結果
    /// </summary>
    public class DeviceIconRequestResult
    {
        /// <summary>
        /// リクエストしたURL
        /// </summary>
        public string RequestedURL { get; }

        /// <summary>
        /// ダウンロードしたアイコンのパス
        /// </summary>
        public string IconPath { get; }

        /// <summary>
        /// DeviceIconRequestResultオブジェクトを生成
        /// </summary>
        /// <param name="requestedUrl">リクエストしたURL</param>
        /// <param name="iconPath">ダウンロードしたアイコンのパス</param>
        public DeviceIconRequestResult(string requestedUrl = null, string iconPath = null)
        {
            this.RequestedURL = requestedUrl;
            this.IconPath = iconPath;
        }
    }
}
