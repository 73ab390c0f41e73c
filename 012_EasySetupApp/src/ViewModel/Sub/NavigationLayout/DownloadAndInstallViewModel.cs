using EasySetup.App.Data;
using EasySetup.App.Presentation;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.App.ViewModel.Sub.InformationView;
using EasySetup.Core;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.PackageControl;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using static EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// The ViewModel for DownloadAndInstallView
    /// </summary>
    public class DownloadAndInstallViewModel : NavigationLayoutViewModelBase, IConfirmSkipDownloadDialogListener
    {
        /// <summary>
        /// The event name of iPrint&Scan
        /// </summary>
        private const string IPRINT_AND_SCAN_EVENT_KEY = "Rendatix iPrint&Scan";

        /// <summary>
        /// Gets the ID of this view ( <see cref="SubViewID"/> )
        /// </summary>
        public override SubViewID ViewID => SubViewID.DownloadAndInstallView;

        /// <summary>
        /// Gets the next view ID of this view.
        /// </summary>
        public override SubViewID NextViewID
        {
            get
            {
                var deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
                var nextID = SubViewID.SetupCompleteView;

                var bplusService = new BPlusSetUpService(deviceInfo, SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo));
                var isBplusEnrollTarget = SetupInformationContainer.ServiceInfoManager.ShouldBPlusServiceSetup(SetupInformationContainer.SelectedDeviceInfo);
                var isSupplyBenefitTarget = SetupInformationContainer.ServiceInfoManager.ShouldBenefitServiceSetup(SetupInformationContainer.SelectedDeviceInfo);
                var isRendatixOfferTarget = SetupInformationContainer.ServiceInfoManager.ShouldServiceOfferSetup(SetupInformationContainer.SelectedDeviceInfo);

                // Services are checked in priority order: BPlus enrollment, then supply benefit,
                // then offer. The setup-complete view is used when none apply.
                if (isBplusEnrollTarget)
                {
                    nextID = SubViewID.BplusEnrollView;
                }
                else if (isSupplyBenefitTarget)
                {
                    nextID = SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported() ? SubViewID.SupplyBenefitView : SubViewID.BenefitView;
                }
                else if (isRendatixOfferTarget)
                {
                    nextID = SubViewID.OneBenefitPageView;
                }

                return nextID;
            }
        }

        /// <summary>
        /// Gets the back view ID of this view.
        /// </summary>
        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// Gets the title name of this view.
        /// </summary>
        public override string ViewTitleName
        {
            get => Properties.Resources.DOWNLOAD_AND_INSTALL_VIEW_TITLE;
            protected set { }
        }

        /// <summary>
        /// Gets and protected sets whether the user can close the window.
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            get => isWindowCloseEnabled;

            protected set
            {
                if (isWindowCloseEnabled == value)
                {
                    return;
                }

                isWindowCloseEnabled = value;
                RaisePropertyChanged(() => IsWindowCloseEnabled);
            }
        }

        /// <summary>
        /// Gets the trans1 transition button state.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// Gets the trans2 transition button state.
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// Gets the trans3 transition button state.
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Next, isVisible: true, isEnabled: false);

        /// <summary>
        /// Gets the trans1 transition button state.
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// Gets the trans2 transition button state.
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// Backing field for <see cref="IsWindowCloseEnabled"/>.
        /// </summary>
        private bool isWindowCloseEnabled = true;

        /// <summary>
        /// Configures the software download queue of processing waiting.
        /// </summary>
        private ConcurrentQueue<SoftwareID> downloadQueue;

        /// <summary>
        /// Configures the software install queue of processing waiting.
        /// </summary>
        private InstallQueue installQueue;

        /// <summary>
        /// Lets one install task at a time take the package at the head of the install queue.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim installSemaphore = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Configures the option data for the software installation.
        /// </summary>
        private InstallOption installOption;

        /// <summary>
        /// Configures the download retry error.
        /// </summary>
        private DownloadErrorType downloadError = DownloadErrorType.Success;

        /// <summary>
        /// Configures the max number of software that download.
        /// </summary>
        private int maxDownloadNum;

        /// <summary>
        /// Configures the max number of software that install.
        /// </summary>
        private int maxInstallNum;

        /// <summary>
        /// Configures the total size of the software that is temporarily saved in the temporary directory.
        /// </summary>
        private long totalDownloadSize;

        /// <summary>
        /// Configures the total size of the software already downloaded.
        /// </summary>
        private long totalReadSize;

        /// <summary>
        /// Configures the download status.
        /// </summary>
        private ProcessStatus downloadStatus = ProcessStatus.Undefined;

        /// <summary>
        /// Configures the install status.
        /// </summary>
        private ProcessStatus installStatus = ProcessStatus.Undefined;

        /// <summary>
        /// Configures the download progress.
        /// </summary>
        private int downloadProgress = 0;

        /// <summary>
        /// Configures the install progress.
        /// </summary>
        private int installProgress = 0;

        private RelayCommand viewLoadedCommand;

        private RelayCommand searchRetryCommand;

        public ObservableCollection<InstallErrorDispObj> InstallErrorDispObjCollection { get; } = new ObservableCollection<InstallErrorDispObj>();

        /// <summary>
        /// Gets and sets the download status.
        /// </summary>
        public ProcessStatus DownloadStatus
        {
            get => downloadStatus;

            set
            {
                if (downloadStatus == value)
                {
                    return;
                }

                downloadStatus = value;
                RaisePropertyChanged(() => DownloadStatus);
                RaisePropertyChanged(() => DownloadProgress);
                RaisePropertyChanged(() => DownloadProgressText);
                RaisePropertyChanged(() => InformationFrameViewAvaiable);

                RaiseTransitionButtonState();
            }
        }

        /// <summary>
        /// Gets and sets the install status.
        /// </summary>
        public ProcessStatus InstallStatus
        {
            get => installStatus;

            set
            {
                if (installStatus == value)
                {
                    return;
                }

                installStatus = value;
                RaisePropertyChanged(() => InstallStatus);
                RaisePropertyChanged(() => InstallProgress);
                RaisePropertyChanged(() => InstallProgressText);
                RaisePropertyChanged(() => InformationFrameViewAvaiable);

                // Closing is only turned off here. This class never turns it back on.
                if (installStatus == ProcessStatus.Processing)
                {
                    IsWindowCloseEnabled = false;
                }

                RaiseTransitionButtonState();
            }
        }

        /// <summary>
        /// Gets the download progress.
        /// </summary>
        public int DownloadProgress
        {
            get => downloadProgress;

            set
            {
                if (downloadProgress == value)
                {
                    return;
                }

                downloadProgress = value;
                RaisePropertyChanged(() => DownloadProgress);
                RaisePropertyChanged(() => DownloadProgressText);
            }
        }

        /// <summary>
        /// Gets the download progress text
        /// </summary>
        public string DownloadProgressText
        {
            get
            {
                switch (DownloadStatus)
                {
                    case ProcessStatus.Completed:
                        return Properties.Resources.DOWNLOAD_PROGRESS_COMPLETED_MESSAGE;

                    case ProcessStatus.Waiting:
                        return Properties.Resources.WAITING_PROGRESS_MESSAGE;

                    case ProcessStatus.Processing:
                        // The counter shows the current item, computed as done plus 1. For
                        // example, with 5 total and 3 still queued, it shows 3/5.
                        if (downloadQueue.TryPeek(out var downloadID))
                        {
                            var downloadNumText = DownloadProgress.ToString() + "% ( " +
                                (maxDownloadNum - downloadQueue.Count + 1).ToString() + "/" + maxDownloadNum.ToString() + " )";

                            return string.Format(Properties.Resources.DOWNLOADING_PROGRESS_MESSAGE, downloadID.GetDisplayName(), downloadNumText);
                        }

                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the install progress.
        /// </summary>
        public int InstallProgress
        {
            get
            {
                // A completed run with no errors always shows 100, which hides the remainder lost
                // to integer division in the per-package increments.
                if (InstallStatus == ProcessStatus.Completed && !HasInstallError)
                {
                    return 100;
                }

                return installProgress;
            }

            set
            {
                if (installProgress == value)
                {
                    return;
                }

                installProgress = value;
                RaisePropertyChanged(() => InstallProgress);
                RaisePropertyChanged(() => InstallProgressText);
            }
        }

        /// <summary>
        /// Gets the install progress text.
        /// </summary>
        public string InstallProgressText
        {
            get
            {
                switch (InstallStatus)
                {
                    case ProcessStatus.Completed:
                        return Properties.Resources.INSTALL_PROGRESS_COMPLETED_MESSAGE;

                    case ProcessStatus.Waiting:
                        return Properties.Resources.WAITING_PROGRESS_MESSAGE;

                    case ProcessStatus.Processing:
                        if (installQueue.TryPeek(out var installID))
                        {
                            // The counter is finished installs plus 1. AppOnly packages are in
                            // neither list, so they are not counted here.
                            var installNumText = " ( " + (installQueue.SucceedList.Count + installQueue.FailedList.Count + 1).ToString() + "/" + maxInstallNum.ToString() + " )";

                            return string.Format(Properties.Resources.INSTALLING_PROGRESS_MESSAGE, installID.GetDisplayName(), installNumText);
                        }

                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets whether there was a download error.
        /// </summary>
        public bool HasDownloadError => DownloadError != DownloadErrorType.Success;

        /// <summary>
        /// Gets the download error message.
        /// </summary>
        public string DownloadErrorMessage
        {
            get
            {
                switch (DownloadError)
                {
                    case DownloadErrorType.FailedToDownload:
                        return Properties.Resources.CHECK_CONNECTION_GUIDANCE_MESSAGE;

                    case DownloadErrorType.InsufficientDiskSpace:
                        return Properties.Resources.INSUFFICIENT_DISK_SPACE_GUIDANCE_MESSAGE;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets and sets the download error.
        /// </summary>
        public DownloadErrorType DownloadError
        {
            get => downloadError;

            set
            {
                if (downloadError == value)
                {
                    return;
                }

                downloadError = value;
                RaisePropertyChanged(() => DownloadError);
                RaisePropertyChanged(() => HasDownloadError);
                RaisePropertyChanged(() => DownloadErrorMessage);
                RaisePropertyChanged(() => InformationFrameViewAvaiable);
            }
        }

        /// <summary>
        /// Gets whether there was a install error.
        /// </summary>
        public bool HasInstallError => InstallErrorDispObjCollection.Count > 0;

        /// <summary>
        /// Gets the <see cref="InformationFrameViewModel"/>.
        /// </summary>
        public InformationFrameViewModel InformationFrameViewModel { get; }

        public bool InformationFrameViewAvaiable => !HasDownloadError && !HasInstallError;

        public RelayCommand ViewLoadedCommand => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () => await SetupSoftware()));

        public RelayCommand SearchRetryCommand => searchRetryCommand ?? (searchRetryCommand = new RelayCommand(async () => await StartDownload()));

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">The container that has various information about setup.</param>
        public DownloadAndInstallViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.SoftwareInstall)
        {
            InformationFrameViewModel = new InformationFrameViewModel(container);

            InstallErrorDispObjCollection.CollectionChanged += InstallErrorCollection_CollectionChanged;
        }

        /// <summary>
        /// Destractor.
        /// </summary>
        ~DownloadAndInstallViewModel()
        {
            InstallErrorDispObjCollection.CollectionChanged -= InstallErrorCollection_CollectionChanged;
        }

        public async override Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            TransitionActionType actionType;

            // Skip the package that failed to download or install. Proceed to post-installation process.
            if (DownloadStatus == ProcessStatus.Completed && InstallStatus == ProcessStatus.Completed)
            {
                HWSetupLogInformation.Instance.DownloadAndInstallResult = HWSetupLogInformation.ResultType.Pass;
                actionType = TransitionActionType.Normal;
            }
            else
            {
                actionType = TransitionActionType.Suspend;

                void skipDownloadAction()
                {
                    HWSetupLogInformation.Instance.DownloadAndInstallResult = HWSetupLogInformation.ResultType.NoEvent;
                    actionType = TransitionActionType.Normal;
                }

                var confirmSkipDownloadDialogService = new Presentation.ConfirmSkipDownloadDialogService();

                confirmSkipDownloadDialogService.Show(this, skipDownloadAction);
            }

            if (actionType == TransitionActionType.Normal)
            {
                // Button or event registration happens only when iPrint&Scan actually installed
                // successfully in this run.
                if (installQueue.SucceedList.Contains(SoftwareID.iPrintAndScan) && IsAvailableIPrintAndScan())
                {
                    var deviceType = SetupInformationContainer.FullPackageModelInfo?.DeviceType ?? DeviceType.Undefined;
                    var buttonRegistrationAvailability = SetupInformationContainer.FullPackageModelInfo?.ButtonRegistrationAvailability ?? false;

                    switch (deviceType)
                    {
                        case DeviceType.Scanner:
                        case DeviceType.MonoLaser_FB:
                        case DeviceType.ColorLaser_FB:
                        case DeviceType.Inkjet_FB:
                            var result = await ButtonRegistration();

                            switch (result)
                            {
                                // Successful button registration.
                                case ButtonRegistationErrorCode.NoErrors:
                                    break;

                                // Unsupport models
                                case ButtonRegistationErrorCode.NotSupportButtonRegistration:
                                    await RegisterWiaEvent();
                                    break;

                                // An error or cancellation has occurred in the button registration.
                                default:
                                    // When button registration is meant to be available but failed
                                    // or was cancelled, no WIA event is registered as a
                                    // substitute.
                                    if (buttonRegistrationAvailability)
                                    {
                                        break;
                                    }

                                    await RegisterWiaEvent();
                                    break;
                            }

                            break;
                    }

                }

                // Stop Loop.
                InformationFrameViewModel.StopLoop();
            }

            return actionType;
        }

        /// <summary>
        /// Occurs when the <see cref="InstallErrorDispObjCollection"/> is changed.
        /// </summary>
        /// <param name="sender">The object on which the event occurred.</param>
        /// <param name="e">Arguments of the event.</param>
        private void InstallErrorCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasInstallError);
            RaisePropertyChanged(() => InformationFrameViewAvaiable);
        }

        /// <summary>
        /// Process to download and install the software.
        /// </summary>
        private async Task SetupSoftware()
        {
            //Prepares the download and install queue.
            PrepareSetup();

            // These are set to Waiting before any download so that OnInstallQueueChanged starts
            // the first install as soon as it is enqueued.
            DownloadStatus = ProcessStatus.Waiting;
            InstallStatus = ProcessStatus.Waiting;

            //Gets the total size of the download path files to prepare for estimated remaining time and download progress display.
            totalDownloadSize = await GetDownloadTotalSize();
            totalReadSize = 0;

            //Starts processing.
            await StartDownload();
        }

        private void PrepareSetup()
        {
            maxDownloadNum = SetupInformationContainer.PackageControlContainer.MaxDownloadNum;
            maxInstallNum = SetupInformationContainer.PackageControlContainer.MaxInstallNum;
            downloadQueue = new ConcurrentQueue<SoftwareID>(SetupInformationContainer.PackageControlContainer.DownloadableSoftwareList);
            installQueue = new InstallQueue(OnInstallQueueChanged);

            installOption = new InstallOption
            {
                AppLangID = SetupInformationContainer.SelectedLangID,
                FoundDeviceInfo = SetupInformationContainer.SelectedDeviceInfo
            };
        }

        private async Task StartDownload()
        {
            // Clearing the error first hides the error message on retry. ResetToTotalReadSize then
            // redraws progress from the bytes already counted.
            ResetDownloadError();
            ResetToTotalReadSize();

            while (!downloadQueue.IsEmpty)
            {
                DownloadStatus = ProcessStatus.Processing;

                // The loop exits with the status still Processing but falls through to mark the
                // download Completed.
                if (!downloadQueue.TryPeek(out var id))
                {
                    break;
                }

                // An id without a package service stops the whole loop, and the download is then
                // marked Completed. Any packages still queued are never downloaded.
                if (!SetupInformationContainer.PackageControlContainer.TryGetValue(id, out var packageControlService))
                {
                    break;
                }

                // The progress callback may arrive off the UI thread, which is why
                // UpdateDownloadProgress dispatches. The package stays at the head of the queue
                // until it succeeds, so a retry downloads it again.
                var downloadResult = await packageControlService.DownloadAsync((p) => UpdateDownloadProgress(p.TotalRead), SetupInformationContainer.DownloadDestinationDirectoryPath);

                DownloadError = downloadResult.ErrorType;
                switch (DownloadError)
                {
                    // On success the package moves from the download queue into the install queue.
                    // Enqueue triggers OnInstallQueueChanged, so installing overlaps with the
                    // remaining downloads.
                    case var _ when DownloadError == DownloadErrorType.Success:
                        totalReadSize += downloadResult.HttpProgress.TotalRead;
                        downloadQueue.TryDequeue(out id);
                        installQueue.Enqueue(id);
                        break;

                    // The loop stops with the failed package still queued. Waiting together with
                    // an error enables the Next button. SearchRetryCommand resumes from the same
                    // package.
                    case var _ when DownloadError == DownloadErrorType.FailedToDownload || DownloadError == DownloadErrorType.InsufficientDiskSpace:
                        DownloadStatus = ProcessStatus.Waiting;
                        ResetToTotalReadSize();
                        return;
                }
            }

            // Success.
            DownloadStatus = ProcessStatus.Completed;

            // There is no install target.
            if (installQueue.IsEmpty())
            {
                InstallStatus = ProcessStatus.Completed;
            }
        }

        /// <summary>
        /// Updates the download progress.
        /// </summary>
        /// <param name="currentReadSize">Current file size read.</param>
        private void UpdateDownloadProgress(long currentReadSize)
        {
            // This is computed in long arithmetic before the int cast to avoid overflow. For
            // example, 30 MB read plus 15 MB current of a 90 MB total gives 50. It shows 0 when
            // the total size is unknown.
            var progress = (int)(totalDownloadSize > 0 ? (totalReadSize + currentReadSize) * 100 / totalDownloadSize : 0);

            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => DownloadProgress = progress);
        }

        /// <summary>
        /// Resets the total read size for displaying the download progress consistently.
        /// </summary>
        private void ResetToTotalReadSize()
        {
            // Passing 0 removes the partial bytes of an aborted download from the displayed
            // percentage, leaving only completed packages counted.
            UpdateDownloadProgress(0);
        }

        /// <summary>
        /// Resets the download error to none.
        /// </summary>
        private void ResetDownloadError()
        {
            DownloadError = DownloadErrorType.Success;
        }

        /// <summary>
        /// Gets the total size of downloadable softwares.
        /// </summary>
        /// <returns>The total size of downloadable softwares.</returns>
        private async Task<long> GetDownloadTotalSize()
        {
            var downloadTotalSize = 0L;

            foreach (var id in downloadQueue)
            {
                if (!SetupInformationContainer.PackageControlContainer.TryGetValue(id, out var packageControlService))
                {
                    continue;
                }

                var fileSize = await packageControlService.GetFileSizeAsync();

                // Negative sizes are skipped, so unknown sizes are excluded. Progress can then
                // exceed 100 if a package's size was not reported.
                if (fileSize >= 0)
                {
                    downloadTotalSize += fileSize;
                }
            }

            return downloadTotalSize;
        }

        /// <summary>
        /// Called by InstallQueue after every Enqueue and every successful Dequeue, so each step of
        /// the chain starts the next one. Installs therefore run one at a time, and a new one
        /// starts only while InstallStatus is Waiting.
        /// </summary>
        private void OnInstallQueueChanged()
        {
            //Processing is inactive
            if (InstallStatus == ProcessStatus.Waiting)
            {
                // Runs on a worker thread, so collection changes are marshalled to the UI
                // dispatcher. Status and progress setters, however, are assigned directly from
                // this thread.
                Task.Run(async () =>
                {
                    // Tasks started by callbacks close together wait here, so each one peeks the
                    // head of the queue only after the task before it has dequeued that package.
                    await installSemaphore.WaitAsync();

                    // This happens when the queue emptied between the callback and this task
                    // running, or an earlier task took the package. Nothing more is started until
                    // the next Enqueue calls back.
                    if (!installQueue.TryPeek(out var id))
                    {
                        installSemaphore.Release();
                        return;
                    }

                    if (!SetupInformationContainer.PackageControlContainer.TryGetValue(id, out var packageControlService))
                    {
                        throw new Exception("PackageControlBaseService must not be null.");
                    }

                    switch (packageControlService.SetupPattern)
                    {
                        // AppOnly packages are only dequeued, not run. The parameterless Dequeue
                        // adds them to neither SucceedList nor FailedList, yet its callback still
                        // starts the next item.
                        case SetupPattern.DownloadOnly:
                            installQueue.Dequeue();
                            break;

                        case SetupPattern.Installable:
                            // Setting Processing before awaiting makes later callbacks from the
                            // download loop skip starting a second parallel install. It also
                            // disables window close.
                            InstallStatus = ProcessStatus.Processing;

                            var result = await InstallSoftware(packageControlService);
                            if (result.ErrorType == RunErrorType.Success)
                            {
                                // This uses integer division, so progress can stop short of 100.
                                // For example, 3 installs give 33 each, which totals 99. The
                                // InstallProgress getter shows 100 once Completed with no errors.
                                InstallProgress += 100 / maxInstallNum;
                            }
                            else
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => InstallErrorDispObjCollection.Add(new InstallErrorDispObj(id, result)));
                            }

                            // Status must return to Waiting before Dequeue. Dequeue's callback
                            // checks Waiting both to start the next install and to mark the whole
                            // install Completed.
                            InstallStatus = ProcessStatus.Waiting;
                            installQueue.Dequeue(result.ErrorType == RunErrorType.Success);
                            break;
                    }
                    installSemaphore.Release();
                });
            }

            //Processing is already completed
            if (DownloadStatus == ProcessStatus.Completed && InstallStatus == ProcessStatus.Waiting && installQueue.IsEmpty())
            {
                InstallStatus = ProcessStatus.Completed;
            }
        }

        /// <summary>
        /// Processes to install the software.
        /// </summary>
        /// <param name="packageControlService">A target packageControlService.</param>
        /// <returns>A task.</returns>
        private async Task<RunResult> InstallSoftware(PackageControlBaseService packageControlService)
        {
            return await packageControlService.RunAsync((status) =>
            {
                switch (status)
                {
                    case RunStatusType.Extracted:
                        if (packageControlService.SoftwareID == SoftwareID.FullPackageV2)
                        {
                            var analyzeService = new FullPackageAnalyzeService(packageControlService.ExtractedRootDirectoryPath);
                            var targetModelName = SetupInformationContainer.SelectedDeviceInfo?.ModelNameWithoutVendorName ?? string.Empty;
                            var targetLangID = SetupInformationContainer.SelectedLangID;
                            var packageModelInfo = analyzeService.GetFullPackageModelInfo(targetModelName, targetLangID);

                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => InformationFrameViewModel.ChangeDeviceType(packageModelInfo.DeviceType, packageModelInfo.DeviceClass, packageModelInfo.SeriesID));
                            // This is stored for the Next button handler, which reads DeviceType
                            // and ButtonRegistrationAvailability from it.
                            SetupInformationContainer.FullPackageModelInfo = packageModelInfo;
                        }
                        break;
                }
            }, installOption);
        }

        private void RaiseTransitionButtonState()
        {
            // Next is enabled either when everything has completed, or when both processes are
            // idle after an error so the user can choose to skip.
            var isEnabled = DownloadStatus == ProcessStatus.Completed && InstallStatus == ProcessStatus.Completed
                || DownloadStatus == ProcessStatus.Waiting && InstallStatus == ProcessStatus.Waiting && (HasDownloadError || HasInstallError);

            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => RTrans3Button.IsEnabled = isEnabled);
        }

        /// <summary>
        /// Register the software to WIA event manager.
        /// </summary>
        /// <returns>A task.</returns>
        private async Task RegisterWiaEvent()
        {
            await Task.Run(() =>
            {
                var deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
                var service = new WiaEventService();
                var result = false;

                switch (deviceInfo.ConnectionType)
                {
                    case ConnectionTypes.USB:
                        result = service.RegisterWithUSB(IPRINT_AND_SCAN_EVENT_KEY, deviceInfo.VendorID, deviceInfo.ProductID);
                        break;

                    case ConnectionTypes.Network:
                        result = service.RegisterWithNetwork(IPRINT_AND_SCAN_EVENT_KEY, deviceInfo.NodeName, deviceInfo.IpAddress);
                        break;

                    // Other connection types register nothing and log nothing.
                    default:
                        return;
                }

                if (!result)
                {
                    DebugLog.WriteLog($"Failed to register WIA event.", DebugLog.LogTypeCritical, deviceInfo);
                }
            });
        }

        /// <summary>
        /// Registers the button settings.
        /// </summary>
        /// <returns>A task.</returns>
        private async Task<ButtonRegistationErrorCode> ButtonRegistration()
        {
            return await Task.Run(() =>
            {
                var deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
                var service = new ButtonRegistrationService();

                return service.Register(deviceInfo);
            });
        }

        /// <summary>
        /// Determines if iPrint&Scan can be used.
        /// </summary>
        /// <returns>True if you can be used.</returns>
        private bool IsAvailableIPrintAndScan()
        {
            if (SetupInformationContainer.PackageControlContainer.TryGetValue(SoftwareID.iPrintAndScan, out var packageControlService)
                && packageControlService.SetupPattern == SetupPattern.Installable)
            {
                return true;
            }

            // This is reached only when the package is not the Any pattern. The caller has already
            // checked the same SucceedList condition.
            return installQueue.SucceedList.Contains(SoftwareID.iPrintAndScan);
        }

        /// <summary>
        /// Called when the selected.
        /// </summary>
        /// <param name="continueAction">The confirm skip download is selected </param>
        public void SkipDonwnloadSelected(Presentation.ConfirmSkipDownloadDialogService dialogService, Action continueAction)
        {
            dialogService.Dismiss();
            continueAction();
        }

        /// <summary>
        /// Called when the canceled.
        /// </summary>
        public void SkipDonwnloadCanceled(Presentation.ConfirmSkipDownloadDialogService dialogService)
        {
            dialogService.Dismiss();
        }

        public class InstallQueue
        {
            private Action callback;

            /// <summary>
            /// These are thread-safe queue operations. SucceedList and FailedList are plain lists
            /// that are written from install worker threads.
            /// </summary>
            private ConcurrentQueue<SoftwareID> queue { get; } = new ConcurrentQueue<SoftwareID>();

            public List<SoftwareID> SucceedList { get; } = new List<SoftwareID>();

            public List<SoftwareID> FailedList { get; } = new List<SoftwareID>();

            public InstallQueue(Action callback)
            {
                this.callback = callback;
            }

            public void Enqueue(SoftwareID id)
            {
                queue.Enqueue(id);
                callback();
            }

            /// <summary>
            /// The callback runs only if an item was actually removed. A Dequeue on an empty queue
            /// triggers no follow-up.
            /// </summary>
            public void Dequeue(bool installSucceed)
            {
                if (queue.TryDequeue(out var id))
                {
                    if (installSucceed)
                    {
                        SucceedList.Add(id);
                    }
                    else
                    {
                        FailedList.Add(id);
                    }

                    callback();
                }
            }

            public void Dequeue()
            {
                if (queue.TryDequeue(out var id))
                {
                    callback();
                }
            }

            public bool TryPeek(out SoftwareID id)
            {
                return queue.TryPeek(out id);
            }

            public bool IsEmpty()
            {
                return queue.IsEmpty;
            }
        }

        public enum ProcessStatus
        {
            Undefined,
            Waiting,
            Processing,
            Completed
        }
    }
}
