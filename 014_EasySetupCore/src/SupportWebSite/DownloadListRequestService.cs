/*
 * Fetches the download list for a URL and wraps it, together with an error code, in a
 * DownloadListRequestResult. When debug overwrite settings exist, the network is skipped. After a
 * configured delay, the list is read from a file resolved next to the executing assembly, then
 * from the path as given, and otherwise an empty list is used. Without those settings,
 * WebRequestService performs the request, and any error other than None becomes ConnectionFailure
 * with no list.
 */
using EasySetup.Core.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace EasySetup.Core.SupportWebSite
{
    public class DownloadListRequestService
    {
        /// <summary>
        /// Execute Request Downloadlist.
        /// </summary>
        /// <param name="url">RequestURL.</param>
        /// <returns>DownloadListRequestResult</returns>
        public async Task<DownloadListRequestResult> GetDownloadList(string url)
        {
            // The mere presence of the overwrite settings, not any flag inside them, switches to
            // the simulated path.
            var overwriteSettings = ApplicationService.Instance.Settings?.DebugInformation?.DownloadListRequestResultOverwrite;
            if (overwriteSettings is not null)
            {
                // Sleep
                await Task.Delay(overwriteSettings.SleepTimeMilliSec);
                DownloadInfo downloadInfo = null;
                // Path on app execution.
                string appBasePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), overwriteSettings.DownloadInfoFilePath);

                // When fileexits on App Execution Dir -> Use this.
                if (File.Exists(appBasePath))
                {
                    // Path.Combine returns the second path unchanged when it is absolute, so this
                    // branch also catches absolute paths. The next branch then serves only
                    // relative paths resolved against the current directory.
                    DebugLog.WriteLog($"Overwrite DownloadInfo setting information has been applied.(In App Executin Path)", DebugLog.LogTypeTrace);
                    downloadInfo = DownloadInfo.Deserialize(appBasePath);
                }
                else if (File.Exists(overwriteSettings.DownloadInfoFilePath))
                {
                    DebugLog.WriteLog($"Overwrite DownloadInfo setting information has been applied.", DebugLog.LogTypeTrace);
                    downloadInfo = DownloadInfo.Deserialize(overwriteSettings.DownloadInfoFilePath);
                }
                else
                {
                    // A missing file is not an error: the result carries an empty Type1List.
                    downloadInfo = new DownloadInfo() { Type1List = new List<Type1Info>() };
                }
                // when ErrorValue is empty -> Treat as "None"

                if (string.IsNullOrEmpty(overwriteSettings.DownloadListRequestErrorValue))
                {
                    // Stores the default on the settings object itself, so later calls find "None"
                    // already set.
                    overwriteSettings.DownloadListRequestErrorValue = DownloadListRequestError.None.ToString();
                }
                return new DownloadListRequestResult(overwriteSettings.DownloadListRequestError, downloadInfo);
            }

            DebugLog.WriteLog($"URL on requesting download list :", DebugLog.LogTypeDebug, url);

            var webRequestService = new WebRequestService();

            // The using block disposes the result after the return value is built, so its stream
            // is only usable inside this block.
            using (var result = await webRequestService.GetRequestResponse(url))
            {
                switch (result.Error)
                {
                    case WebRequestError.None:
                        var downloadInfo = DownloadInfo.Deserialize(result.Stream);
                        // RunningAsMacTest is passed only on success, and it defaults to false
                        // when the settings are absent.
                        return new DownloadListRequestResult(DownloadListRequestError.None, downloadInfo, ApplicationService.Instance.Settings?.DebugInformation?.RunningAsMacTest ?? false);
                    default:
                        return new DownloadListRequestResult(DownloadListRequestError.ConnectionFailure, null);
                }
            }
        }
    }
}
