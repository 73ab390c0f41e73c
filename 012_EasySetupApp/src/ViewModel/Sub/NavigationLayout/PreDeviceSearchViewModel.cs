/*
 * Checks whether the chosen product is reachable before device selection. On load, it runs a
 * network device search limited to 10 seconds. A device counts as a hit when its model appears in
 * the product's DeviceList and, for network devices, its reported interface matches the user's
 * wired or wireless choice. On a hit it logs Pass and raises Next. Otherwise it downloads and runs
 * a WLAN wizard, either the standard one or the ODM one, whichever has a package URL. A successful
 * run stores the service in the container and raises Next, and any failure switches to
 * ConnectionFailure. ViewState drives the title and the Retry (LTrans1) and Back (RTrans2)
 * buttons. The timer and the search service are shared between the timer callback and the search
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.PackageControl;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// Advances automatically when it succeeds; users only act through Retry, Back or Next after a
    /// failure.
    /// </summary>
    public class PreDeviceSearchViewModel : NavigationLayoutViewModelBase
    {
        /// <summary>
        /// Each value selects a title in ViewTitleName and a button layout in
        /// RaiseTransitionButtonState.
        /// </summary>
        public enum ViewStateType
        {
            /// <summary>
            /// Gets an empty title and hides both Retry and Back.
            /// </summary>
            Undefined,
            /// <summary>
            /// デバイス検出中
            /// </summary>
            SearchingDevice,

            /// <summary>
            /// インターネット接続確認中
            /// </summary>
            InquiringServer,

            /// <summary>
            /// 接続失敗
            /// </summary>
            ConnectionFailure
        }

        /// <summary>
        /// DeviceSearchingのタイマー
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// デバイス検索サービス
        /// </summary>
        private Core.DeviceSearching.SearchDeviceService searchDeviceService;

        /// <summary>
        /// 接続状態
        /// </summary>
        private ViewStateType viewState = ViewStateType.SearchingDevice;

        /// <summary>
        /// ViewLoadedCommand
        /// </summary>
        private GalaSoft.MvvmLight.Command.RelayCommand viewLoadedCommand;
        /// <summary>
        /// Creates the timer up front, so it exists before ViewLoadedCommand starts the first
        /// search.
        /// </summary>
        public PreDeviceSearchViewModel(SetupInformationContainer container) : base(container, NavigationStepID.ConnectToMachine)
        {
            this.Initialize();
        }

        /// <summary>
        /// デバイス検索のタイムアウトミリ秒
        /// </summary>
        private const int SEARCHING_TIME_MILLISEC = 10000;

        /// <summary>
        /// Viewの名称
        /// </summary>
        public override SubViewID ViewID => SubViewID.PreDeviceSearchView;

        /// <summary>
        /// 次のViewID
        /// </summary>
        public override SubViewID NextViewID => SubViewID.SelectDeviceView;

        /// <summary>
        /// 戻るViewがあった場合、そのViewIDを返す。ない場合はnull。
        /// </summary>
        public override SubViewID BackViewID { get; } = SubViewID.SelectInterfaceView;

        /// <summary>
        /// Viewのタイトル名
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                // Reads the property rather than the field, although both return the same value.
                switch (ViewState)
                {
                    case ViewStateType.SearchingDevice:
                        return Properties.Resources.PRE_DEVICE_SEARCHING_VIEW_TITLE;

                    case ViewStateType.InquiringServer:
                        return Properties.Resources.CONNECTING_SERVER_VIEW_TITLE;

                    case ViewStateType.ConnectionFailure:
                        return Properties.Resources.FAILED_TO_CONNECT_SERVER_VIEW_TITLE;

                    default:
                        return string.Empty;
                }
            }
            // Assignments are ignored because the title is derived only from ViewState.
            protected set { }
        }

        /// <summary>
        /// 右トランジションボタンの表示情報
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// 右トランジションボタンの表示情報
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Back, isVisible: true, isEnabled: false);

        /// <summary>
        /// 右トランジションボタンの表示情報（「次へ」ボタン）
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Next, isVisible: true, isEnabled: false);

        /// <summary>
        /// 左トランジションボタンの表示情報
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Retry, isVisible: false, isEnabled: false);

        /// <summary>
        /// 左トランジションボタンの表示情報
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// ユーザー操作を介さずに、画面遷移を行うイベント
        /// </summary>
        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;
        /// <summary>
        /// ウィンドウを閉じる操作が可能か
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            get => true;
            protected set { }
        }

        /// <summary>
        /// ビューの接続状態
        /// </summary>
        public ViewStateType ViewState
        {
            get
            {
                return this.viewState;
            }
            set
            {
                // Notifies only on a real change. Because the field starts as SearchingDevice, the
                // first search raises nothing, and the buttons keep their initial setup with Retry
                // hidden and Back disabled.
                if (this.viewState != value)
                {
                    this.viewState = value;
                    this.RaisePropertyChanged(() => this.ViewState);
                    // The title depends on ViewState, so it must be refreshed alongside it.
                    this.RaisePropertyChanged(() => this.ViewTitleName);
                    this.RaiseTransitionButtonState();
                }
            }
        }
        /// <summary>
        /// Every load runs the whole check again, starting with a new device search.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ViewLoadedCommand
            => this.viewLoadedCommand ?? (this.viewLoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
            {
                await this.CheckConnectedDeviceExists();
            }));

        /// <summary>
        /// Retry skips the device search and goes straight to downloading and running the wizard
        /// again.
        /// </summary>
        public override async Task<TransitionActionType> OnLTrans1ButtonClickCommand()
        {
            await CallWlanSetupWizard();
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// Back only logs Close; the caller carries out the navigation itself.
        /// </summary>
        public override Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            return Task.Run(() =>
            {
                Core.Log.HWSetupLogInformation.Instance.PreDeviceSearchResult = Core.Log.HWSetupLogInformation.ResultType.Close;

                return TransitionActionType.Normal;
            });
        }

        /// <summary>
        /// Next logs Pass before navigation, matching the automatic success paths.
        /// </summary>
        public override Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            return Task.Run(() =>
            {
                Core.Log.HWSetupLogInformation.Instance.PreDeviceSearchResult = Core.Log.HWSetupLogInformation.ResultType.Pass;

                return TransitionActionType.Normal;
            });
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <returns></returns>
        private void Initialize()
        {
            // The timer fires SEARCHING_TIME_MILLISEC (10,000 ms) after Start. Its Elapsed handler
            // runs on a thread-pool thread, not the UI thread.
            this.timer = new System.Timers.Timer(SEARCHING_TIME_MILLISEC);
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
        }

        // デバイス検索のタイマー動作による割込み
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reached only when no match stopped the timer first, so it ends a search that found
            // nothing in 10 seconds.
            this.searchDeviceService.Stop();
            this.timer.Stop();

            DebugLog.WriteLog("Target Device Not Founded", DebugLog.LogTypeDebug);
        }

        private async Task CheckConnectedDeviceExists()
        {
            // The product's DeviceList serves as the list of accepted model names.
            if (await this.TargetModelExists(this.SetupInformationContainer.SelectedProduct.Product.DeviceList))
            {
                Core.Log.HWSetupLogInformation.Instance.PreDeviceSearchResult = Core.Log.HWSetupLogInformation.ResultType.Pass;

                // A matching device is already reachable, so the wizard is skipped.
                this.TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
            }
            else
            {
                // No matching device was seen, so the WLAN wizard path is tried instead.
                await this.CallWlanSetupWizard();
            }
        }

        /// <summary>
        /// 指定のモデル名がデバイス検索結果に存在するか
        /// </summary>
        /// <param name="modelNameList"></param>
        /// <returns></returns>
        private async Task<bool> TargetModelExists(List<string> modelNameList)
        {
            this.ViewState = ViewStateType.SearchingDevice;

            // The search callback captures this flag, and it is read only after Start has been
            // awaited.
            bool exists = false;
            // A new service on each search replaces the one that Timer_Elapsed would stop.
            this.searchDeviceService = new SearchDeviceService();
            // Only network connections are searched.
            List<ConnectionTypes> connectionTypes = new List<ConnectionTypes>() { ConnectionTypes.Network };

            // Started before the search so that the 10-second limit covers the whole search.
            this.timer.Start();

            await this.searchDeviceService.Start(async (d) =>
            {
                // Compares case-insensitively, so "abc-100" matches "ABC-100". A null list or an
                // empty-string entry yields no match, and such devices are ignored.
                if (!string.IsNullOrEmpty(modelNameList?.FirstOrDefault((x) => string.Equals(d.ModelNameWithoutVendorName, x, StringComparison.OrdinalIgnoreCase))))
                {
                    // For network devices the model match is not enough; the device's reported
                    // interface must also agree with the user's choice.
                    if (d.ConnectionType == ConnectionTypes.Network)
                    {
                        var ins = new Core.MIB.DeviceInterfaceService(d);
                        Core.MIB.DeviceInterfaceService.NetworkInterfaceTypes type = await ins.GetNetworkInterfaceType();
                        if (!this.IsConditionMatch(type, this.SetupInformationContainer.SelectedInterfaceType))
                        {
                            // A mismatch only skips this device, so the search keeps running until
                            // another match appears or the timer fires.
                            return;
                        }
                    }

                    //デバイスが見つかった
                    exists = true;
                    // Stopping the timer first keeps Timer_Elapsed from firing later and logging a
                    // failed search.
                    this.timer.Stop();
                    this.searchDeviceService.Stop();
                }
            }, connectionTypes, modelNameList);
            return exists;
        }
        private bool IsConditionMatch(Core.MIB.DeviceInterfaceService.NetworkInterfaceTypes inquiry, SearchInterfaceType userSelected)
        {
            // Only two pairings count: Wireless with Wireless, and Wired with WiredOrUSB. A wired
            // device found while Wireless is selected returns false.
            return (inquiry == Core.MIB.DeviceInterfaceService.NetworkInterfaceTypes.Wireless && userSelected == SearchInterfaceType.Wireless)
                || (inquiry == Core.MIB.DeviceInterfaceService.NetworkInterfaceTypes.Wired && userSelected == SearchInterfaceType.WiredOrUSB);
        }
        private async Task CallWlanSetupWizard()
        {
            // Leaves SearchingDevice here, so this is the first state change that updates the
            // buttons and title.
            this.ViewState = ViewStateType.InquiringServer;
            // The log flag is set before the download is tried and stays set even if the download
            // fails.
            Core.Log.SetupLogInformation.Instance.SetIsDownloadedWlanWizardLog(true);
            WlanWizardControlBaseService service = this.CreateWlanWizControlServiceInstance();
            // With no package URL for either tool, the view shows the connection failure state.
            if (service == null)
            {
                // No package URL exists for either wizard, so no download is attempted.
                this.ViewState = ViewStateType.ConnectionFailure;
            }
            if (service != null)
            {
                // Progress reports are ignored, and the package is saved to the current download
                // directory.
                var downloadResult = await service.DownloadAsync(
                    progress =>
                    {
                    }, Core.DirectoryManager.DownloadCurrentDirectoryPath);
                if (downloadResult.ErrorType == DownloadErrorType.Success)
                {
                    InstallOption option = new InstallOption();
                    // Passes the user's selected language to the wizard run.
                    option.AppLangID = this.SetupInformationContainer.SelectedLangID;

                    var runResult = await service.RunAsync(
                        status =>
                        {
                        }, option);

                    if (runResult.ErrorType == RunErrorType.Success)
                    {
                        // Keeps the service that ran successfully so that later steps can use it
                        // through the container.
                        this.SetupInformationContainer.WlanWizardControlService = service;

                        Core.Log.HWSetupLogInformation.Instance.PreDeviceSearchResult = Core.Log.HWSetupLogInformation.ResultType.Pass;

                        this.TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                    }
                    else
                    {
                        // The wizard ran but did not report success; Retry downloads and runs it
                        // again.
                        this.ViewState = ViewStateType.ConnectionFailure;
                    }
                }
                else
                {
                    // The download failed, so the run is skipped.
                    this.ViewState = ViewStateType.ConnectionFailure;
                }
            }
        }

        private WlanWizardControlBaseService CreateWlanWizControlServiceInstance()
        {
            // The standard wizard is preferred. The ODM wizard is used only when the standard URL
            // is null or empty, and only the standard wizard receives the product's MdlList.
            string tmpUrl = string.Empty;
            // Default ConfigModel: WlanWizard
            tmpUrl = this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
            if (!string.IsNullOrEmpty(tmpUrl))
            {
                List<string> mdlList = this.SetupInformationContainer.SelectedProduct?.Product?.MdlList;
                return new WlanWizardControlService(tmpUrl, SoftwareID.WlanWizard, mdlList);
            }

            // ODM ConfigModel: WlanWizardODM
            tmpUrl = this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizOdmPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
            if (!string.IsNullOrEmpty(tmpUrl))
            {
                return new WlanWizardOdmControlService(tmpUrl, SoftwareID.WlanWizardOdm);
            }

            return null;
        }
        private void RaiseTransitionButtonState()
        {
            // Only Retry and Back change here; the Next button keeps its constructor values.
            switch (this.viewState)
            {
                case ViewStateType.SearchingDevice:
                // Both buttons stay visible but disabled while work is in progress.
                case ViewStateType.InquiringServer:
                    this.LTrans1Button.IsVisible = true;
                    this.RTrans2Button.IsVisible = true;
                    this.LTrans1Button.IsEnabled = false;
                    this.RTrans2Button.IsEnabled = false;
                    break;

                // Failure is the only state in which the user can press Retry or Back.
                case ViewStateType.ConnectionFailure:
                    this.LTrans1Button.IsVisible = true;
                    this.RTrans2Button.IsVisible = true;
                    this.LTrans1Button.IsEnabled = true;
                    this.RTrans2Button.IsEnabled = true;
                    break;

                default:
                    this.LTrans1Button.IsVisible = false;
                    this.RTrans2Button.IsVisible = false;
                    this.LTrans1Button.IsEnabled = false;
                    this.RTrans2Button.IsEnabled = false;
                    break;
            }
        }
    }
}
