/*
 * Provides the shared download and run workflow for software packages, with CreateService choosing
 * a subclass per SoftwareID. A caller can query GetFileSizeAsync, then call DownloadAsync to save
 * the file into a folder, then the subclass's RunAsync, which reads DownloadedFilePath. Each
 * network call creates a new CancellationTokenSource in one shared field, so CancelDownload
 * cancels only the most recent call. Settings from ApplicationService can override, per
 * SoftwareID, the downloaded file path, the setup pattern and the download or run outcome.
 */
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EasySetup.Core.PackageControl
{
    public abstract class PackageControlBaseService
    {
        public string URL { get; }
        public SoftwareID SoftwareID { get; }
        public string ExtractedRootDirectoryPath { get; internal set; }

        public string DownloadedFilePath
        {
            // A debug entry for this SoftwareID wins: its path is used as is if the file exists,
            // otherwise it is treated as relative to the assembly's folder. Without an entry, the
            // path set by DownloadAsync is returned. The default-pair check is needed because
            // FirstOrDefault on key/value pairs yields an empty pair, not null, when nothing
            // matches.
            get => ApplicationService.Instance.Settings?.DebugInformation?.DownloadedFileInformation?.FirstOrDefault(x => x.Key.SoftwareID == SoftwareID) is KeyValuePair<ApplicationSettings.SoftwareIDInformationData, string> value &&
                !value.Equals(default(KeyValuePair<ApplicationSettings.SoftwareIDInformationData, string>)) ?
                (File.Exists(value.Value) ?
                 value.Value :
                 Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), value.Value))
                : downloadedFilePath;

            internal set => downloadedFilePath = value;
        }
        /// <summary>
        /// Recomputed on each read, so a change to the settings takes effect without recreating the
        /// service.
        /// </summary>
        public SetupPattern SetupPattern => GetSetupPattern();


        private SetupPattern defaultSetupPattern;
        protected CancellationTokenSource cancellationTokenSource;
        private string downloadedFilePath;

        /// <summary>
        /// A null or empty url throws; softwareID is stored without any check.
        /// </summary>
        protected PackageControlBaseService(string url, SoftwareID softwareID, SetupPattern defaultSetupPattern)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url must not be null or empty.");
            }

            URL = url;
            SoftwareID = softwareID;
            this.defaultSetupPattern = defaultSetupPattern;
        }

        /// <summary>
        /// Both firmware tool IDs map to one class, the mdl list reaches only the WlanWizard
        /// service, and an unlisted ID returns null, so callers must check the result.
        /// </summary>
        public static PackageControlBaseService CreateService(SoftwareID softwareID, string url, List<string> mdl = null)
        {
            switch (softwareID)
            {
                case SoftwareID.FullPackageV1:
                    {
                        return new FullPackageControlService(url, softwareID);
                    }
                case SoftwareID.FullPackageV2:
                    {
                        return new FullPackageControlServiceV2(url, softwareID);
                    }
                case SoftwareID.iPrintAndScan:
                    {
                        return new IPrintAndScanPackageControlService(url, softwareID);
                    }
                case SoftwareID.FirmwareUpdateTool:
                case SoftwareID.FirmwareUpdateToolOdm:
                    {
                        return new FirmUpdateToolPackageControlService(url, softwareID);
                    }
                case SoftwareID.WlanWizard:
                    {
                        return new WlanWizardControlService(url, softwareID, mdl);
                    }
                case SoftwareID.WlanWizardOdm:
                    {
                        return new WlanWizardOdmControlService(url, softwareID);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Replaces cancellationTokenSource, so a CancelDownload made during this call stops the
        /// size query.
        /// </summary>
        public virtual async Task<long> GetFileSizeAsync()
        {
            cancellationTokenSource = new CancellationTokenSource();
            var httpService = new HttpService(HttpService.CreateDefaultProxy());
            return await httpService.GetFileSize(URL, cancellationTokenSource.Token);
        }

        public virtual async Task<DownloadResult> DownloadAsync(Action<HttpProgress> progressCallback, string downloadDestinationDirectoryPath)
        {
            DebugLog.WriteLog("Download destination folder :", DebugLog.LogTypeDebug, downloadDestinationDirectoryPath);
            //Add exist folder and false disk space
            if (!Directory.Exists(downloadDestinationDirectoryPath))
            {
                // A missing destination folder is reported as InsufficientDiskSpace, the same
                // result as a failed file store below.
                return new DownloadResult(DownloadErrorType.InsufficientDiskSpace);
            }

            var debugSetting = GetDebugDownloadSetting();
            // With a debug outcome configured, no request is sent; after three seconds the
            // configured error type is returned with a completed, zero-size progress.
            if (debugSetting.HasDebugSetting)
            {
                await Task.Delay(3000);
                return new DownloadResult(debugSetting.Result, new HttpProgress(0, 0, HttpServiceState.Complete));
            }

            var result = await Task.Run(async () =>
            {
                // The file name is the last segment of the URL path, so a URL ending in
                // /pkg/setup.exe saves as setup.exe in the destination folder; this is also the
                // path DownloadedFilePath returns when no debug entry exists.
                downloadedFilePath = Path.Combine(downloadDestinationDirectoryPath, new Uri(URL).Segments.Last());
                // A new token is created before the request, so CancelDownload stops this
                // transfer.
                cancellationTokenSource = new CancellationTokenSource();
                var httpService = new HttpService(HttpService.CreateDefaultProxy());
                using (var httpResult = await httpService.DownloadToFile(URL, progressCallback, cancellationTokenSource.Token, downloadedFilePath))
                {
                    // Maps the HTTP outcome to a DownloadErrorType while keeping its progress;
                    // values not listed become Undefined.
                    switch (httpResult.Result)
                    {
                        case HttpServiceResult.Success:
                            return new DownloadResult(DownloadErrorType.Success, httpResult.HttpProgress);
                        case HttpServiceResult.Canceled:
                            return new DownloadResult(DownloadErrorType.Canceled, httpResult.HttpProgress);
                        case HttpServiceResult.FailedToDownload:
                            return new DownloadResult(DownloadErrorType.FailedToDownload, httpResult.HttpProgress);
                        case HttpServiceResult.FailedToFileStore:
                            return new DownloadResult(DownloadErrorType.InsufficientDiskSpace, httpResult.HttpProgress);
                        default:
                            return new DownloadResult(DownloadErrorType.Undefined, httpResult.HttpProgress);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Subclasses install or launch the downloaded package and report the outcome through
        /// statusCallback and the returned RunResult.
        /// </summary>
        public abstract Task<RunResult> RunAsync(Action<RunStatusType> statusCallback, InstallOption installOption);

        public virtual void CancelDownload()
        {
            // Does nothing if neither GetFileSizeAsync nor DownloadAsync has run yet.
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// A setup pattern from the customize settings for this SoftwareID overrides the default
        /// given to the constructor.
        /// </summary>
        public virtual SetupPattern GetSetupPattern()
        {
            var setupPatternInfo = ApplicationService.Instance.Settings?.CustomizeInformation?.SetupPatternInformation?.FirstOrDefault(x => x.Key.SoftwareID == this.SoftwareID);
            return setupPatternInfo is KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.SetupPatternInformationData> value &&
                !value.Equals(default(KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.SetupPatternInformationData>)) ?
                value.Value.SetupPattern : defaultSetupPattern;
        }

        /// <summary>
        /// HasDebugSetting is true only when the debug settings hold a download error entry for
        /// this SoftwareID; otherwise an empty setting is returned.
        /// </summary>
        protected DebugDownloadSetting GetDebugDownloadSetting()
        {
            var setting = ApplicationService.Instance.Settings.DebugInformation;
            if (setting?.DownloadErrorInformation?.FirstOrDefault(x => x.Key.SoftwareID == SoftwareID) is KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.DownloadErrorTypeInformationData> data &&
                !data.Equals(default(KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.DownloadErrorTypeInformationData>)))
            {
                return new DebugDownloadSetting(data.Value);
            }

            return new DebugDownloadSetting();
        }

        /// <summary>
        /// Same lookup as GetDebugDownloadSetting, over run error entries; RunAsync uses it to
        /// return a configured result instead of running.
        /// </summary>
        protected DebugInstallSetting GetDebugInstallSetting()
        {
            var setting = ApplicationService.Instance.Settings.DebugInformation;
            if (setting?.RunErrorTypeInformation?.FirstOrDefault(x => x.Key.SoftwareID == SoftwareID) is KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.RunErrorTypeInformationData> data &&
                !data.Equals(default(KeyValuePair<ApplicationSettings.SoftwareIDInformationData, ApplicationSettings.RunErrorTypeInformationData>)))
            {
                return new DebugInstallSetting(data.Value);
            }

            return new DebugInstallSetting();
        }

        /// <summary>
        /// Wraps an optional configured download error; Result falls back to Undefined when none is
        /// present.
        /// </summary>
        public class DebugDownloadSetting
        {
            public ApplicationSettings.DownloadErrorTypeInformationData DownloadErrorTypeInformationData { get; }
            public bool HasDebugSetting => DownloadErrorTypeInformationData != null;
            public DownloadErrorType Result => DownloadErrorTypeInformationData?.DownloadErrorType ?? DownloadErrorType.Undefined;

            public DebugDownloadSetting(ApplicationSettings.DownloadErrorTypeInformationData informationData = null)
            {
                this.DownloadErrorTypeInformationData = informationData;
            }
        }

        /// <summary>
        /// Wraps an optional configured run error; Result falls back to Undefined when none is
        /// present.
        /// </summary>
        public class DebugInstallSetting
        {
            public ApplicationSettings.RunErrorTypeInformationData RunErrorTypeInformationData { get; }
            public bool HasDebugSetting => RunErrorTypeInformationData != null;
            public RunErrorType Result => RunErrorTypeInformationData?.RunErrorType ?? RunErrorType.Undefined;

            public DebugInstallSetting(ApplicationSettings.RunErrorTypeInformationData informationData = null)
            {
                this.RunErrorTypeInformationData = informationData;
            }
        }
    }
}
