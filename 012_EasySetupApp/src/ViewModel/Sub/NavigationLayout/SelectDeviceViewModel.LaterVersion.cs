/*
 * Drives the device-selection step of the setup wizard. Each search clears the list, shows
 * progress and starts a 60-second timer. It then either scans the local subnet and USB or queries
 * one user-entered IP address, and keeps only devices whose model is in the selected product's
 * list and whose initial-setup state and network interface fit. Matching devices are added to an
 * observable collection on the UI thread, and its change handler selects the first entry and
 * switches from progress to the list view. If nothing arrives before the timer fires, the elapsed
 * handler makes that switch instead. The Next handler stops the search, stores and logs the chosen
 * device, and picks the following view from its initial-setup state, while listener callbacks
 * receive results from the IP-entry and WLAN-wizard download dialogs.
 */
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using EasySetup.App.Properties;
using EasySetup.Core.SSS;
using EasySetup.Core.PackageControl;
using EasySetup.Core.DefaultWlanSetup;
using GalaSoft.MvvmLight.Threading;
using EasySetup.App.Presentation;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core.ZALDENO;
using static EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj;
using System.Timers;
using static EasySetup.Core.MIB.DeviceInterfaceService;
using EasySetup.Core.BPlus;
using EasySetup.Core.SettingInformation.ApplicationSettings;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// SelectDevice画面のViewModelクラス。
    /// </summary>
    public class SelectDeviceViewModel : NavigationLayoutViewModelBase, IInputIPAddressDialogListener, IWlanSetupWizardDownloadDialogListener
    {
        #region fieid

        #region Control

        /// <summary>
        /// Only the right-side Back and Next buttons have a defined type here; the other three are
        /// Undefined.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Back, true, true);
        /// <summary>
        /// The Next button's enabled state is then driven by the SelectedDeviceInfo setter, so it
        /// tracks whether a device row is selected.
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Next, true, false);
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);

        #endregion Control

        /// <summary>
        /// デバイス検索タイムアウト時間。
        /// </summary>
        private const int SEARCHING_TIME_MILLISEC = 60000;

        /// <summary>
        /// 次回遷移画面。
        /// </summary>
        private SubViewID nextID = SubViewID.SelectSoftwareView;

        /// <summary>
        /// デバイス検索状態。
        /// </summary>
        private DeviceSearchStateType deviceSearchState = DeviceSearchStateType.Progress;

        /// <summary>
        /// デバイス検索状態定義クラス。
        /// </summary>
        public enum DeviceSearchStateType { Undefined, Progress, ListView }

        /// <summary>
        /// デバイス検索情報管理リスト。
        /// </summary>
        public ObservableCollection<FoundDeviceInfoDispObj> FoundDeviceInfoDispObjCollection { get; } =
            new ObservableCollection<FoundDeviceInfoDispObj>();

        #region Storyboard定義

        /// <summary>
        /// タイムアウトタイマー。
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// デバイス検索サービス。
        /// </summary>
        private SearchDeviceService searchDeviceService;
        /// <summary>
        /// マスター画面で選択しているインターフェースタイプ。
        /// </summary>
        private SearchInterfaceType selectedInterfaceType;
        /// <summary>
        /// DataGridから選択されているデバイス情報のスナップショット。
        /// </summary>
        private FoundDeviceInfoDispObj selectedDeviceInfo;

        #endregion Storyboard定義

        #region コマンド定義

        /// <summary>
        /// ViewLoadedCommandのフィールド。
        /// </summary>
        private RelayCommand viewLoadedCommand;
        /// <summary>
        /// リトライCommand。
        /// </summary>
        private RelayCommand retryCommand;
        /// <summary>
        /// InputIPAddressCommand。
        /// </summary>
        private RelayCommand inputIPAddressCommand;
        /// <summary>
        /// LaunchWlanWizCommand。
        /// </summary>
        private RelayCommand launchWlanWizCommand;

        #endregion コマンド定義

        #endregion fieid

        #region プロパティ

        /// <summary>
        /// このViewのコンテンツのIDを取得します。
        /// </summary>
        public override SubViewID ViewID { get => SubViewID.SelectDeviceView; }
        /// <summary>
        /// NextボタンやFinishボタンを押したときに次に遷移するべきViewのIDを取得します。
        /// </summary>
        public override SubViewID NextViewID { get => nextID; }
        /// <summary>
        /// BackボタンやFinishボタンを押したときに次に遷移するべきViewのIDを取得します。
        /// </summary>
        public override SubViewID BackViewID
        {
            // Reads the interface type from the shared container rather than the local
            // SelectedInterfaceType copy, which is filled only once the view has loaded.
            get
            {
                switch (SetupInformationContainer.SelectedInterfaceType)
                {
                    case SearchInterfaceType.Wireless:
                        // For a wireless search, Back goes wherever the PreDeviceSearchView would
                        // go back to, skipping that view itself.
                        return SubViewModelContainer.Instance.Container[SubViewID.PreDeviceSearchView].BackViewID;
                    case SearchInterfaceType.WiredOrUSB:
                        return SubViewID.ConnectGuidanceView;
                    default:
                        // Any interface type other than the two handled here has no back target.
                        return SubViewID.Undefined;
                }
            }
        }
        /// <summary>
        /// 表示するタイトル。
        /// </summary>
        public override string ViewTitleName { get => Resources.SELECT_DEVICE_VIEW_TITLE; protected set { } }
        /// <summary>
        /// Windowの閉じるボタンが押下可能かを取得するプロパティ。
        /// </summary>
        public override bool IsWindowCloseEnabled { get => true; protected set { } }

        /// <summary>
        /// デバイス検索状態プロパティ。
        /// </summary>
        public DeviceSearchStateType DeviceSearchState
        {
            get => deviceSearchState;
            set
            {
                // The equality guard raises PropertyChanged only on a real change, so repeated
                // FinishProgress calls from the timer and the collection handler notify the view
                // once.
                if (deviceSearchState != value)
                {
                    deviceSearchState = value;
                    RaisePropertyChanged(() => DeviceSearchState);
                }
            }
        }
        /// <summary>
        /// マスター画面で選択しているインターフェースタイプ。
        /// </summary>
        public SearchInterfaceType SelectedInterfaceType
        {
            get => selectedInterfaceType;
            set
            {
                if (selectedInterfaceType != value)
                {
                    selectedInterfaceType = value;
                    RaisePropertyChanged(() => SelectedInterfaceType);
                }
            }
        }

        #region Init
        /// <summary>
        /// コンストラクタ。
        /// 初期化を実行する。
        /// </summary>
        /// <param name="container">製品の状態を保持するコンテナ。</param>
        public SelectDeviceViewModel(SetupInformationContainer container) :
            base(container, NavigationStepID.ConnectToMachine)
        {
            // Subscribed before any search runs, so the first added device is selected and the
            // progress display ends as soon as it appears.
            FoundDeviceInfoDispObjCollection.CollectionChanged += FoundDeviceInfoDispObjCollection_CollectionChanged;
            // Creates the timeout timer that StartProgress and FinishProgress start and stop.
            Initialize();
        }


        /// <summary>
        /// デストラクタ。
        /// </summary>
        ~SelectDeviceViewModel()
        {
            // Removes the collection handler when the finalizer runs.
            FoundDeviceInfoDispObjCollection.CollectionChanged -= FoundDeviceInfoDispObjCollection_CollectionChanged;
        }
        #endregion

        /// <summary>
        /// タイムアウトタイマーを初期化する。
        /// </summary>
        private void Initialize()
        {
            // Created once and reused for every search; StartProgress starts it and FinishProgress
            // stops it.
            timer = new System.Timers.Timer(SEARCHING_TIME_MILLISEC);
            timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// タイムアウト時に結果表示へ切り替える。
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread unless a synchronizing
            // object is set, and none is set here. This switches the view to the list even when no
            // device was found.
            FinishProgress();
            Core.Log.DebugLog.WriteLog("Progress Timer_Elapsed", Core.Log.DebugLog.LogTypeDebug);
        }

        #endregion Storyboard定義

        #region DataGrid

        /// <summary>
        /// DataGridから選択されているデバイス情報のスナップショット。
        /// </summary>
        public FoundDeviceInfoDispObj SelectedDeviceInfo
        {
            get => selectedDeviceInfo;
            set
            {
                if (selectedDeviceInfo != value)
                {
                    selectedDeviceInfo = value;
                    RaisePropertyChanged(() => SelectedDeviceInfo);
                    // Next is enabled exactly when a row is selected, so a null selection leaves
                    // it disabled.
                    RTrans3Button.IsEnabled = SelectedDeviceInfo != null; //選択前はNextボタンが非活性にする
                }
            }
        }

        #endregion DataGrid

        #region mehod

        /// <summary>
        /// ViewLoadedCommand。
        /// </summary>
        public RelayCommand ViewLoadedCommand =>
            viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () =>
            {
                // Marks detection as not yet successful; only OnRTrans3ButtonClickCommand sets it
                // back to true.
                SetupLogInformation.Instance.SetIsSuccessDeviceDetectLog(false);
                // Clears the shared selection, so a device chosen on an earlier pass does not
                // carry into this one.
                SetupInformationContainer.SelectedDeviceInfo = null; // ガイダンスのリトライで戻ってきたときのクリア
                // Copies the interface type into the bindable property, which the Next handler
                // later reads to choose the logged interface.
                SelectedInterfaceType = SetupInformationContainer.SelectedInterfaceType;

                // ログのクリア
                HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.None;
                // These results belong to this step and the steps after it, so each is reset to
                // None before a new pass.
                HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.None;
                HWSetupLogInformation.Instance.InitialSetupGuidanceResult = HWSetupLogInformation.ResultType.None;
                HWSetupLogInformation.Instance.SelectSoftwareResult = HWSetupLogInformation.ResultType.None;
                HWSetupLogInformation.Instance.DownloadAndInstallResult = HWSetupLogInformation.ResultType.None;

                // デバイス検索開始
                await UpdateFoundDeviceInfoDispObjCollection(null);
            }));

        /// <summary>
        /// RetryCommand。
        /// </summary>
        public RelayCommand RetryCommand =>
            retryCommand ?? (retryCommand = new RelayCommand(async () =>
            {
                // デバイス検索開始
                await UpdateFoundDeviceInfoDispObjCollection(null);
            }));

        /// <summary>
        /// InputIPAddressCommand
        /// </summary>
        public RelayCommand InputIPAddressCommand => inputIPAddressCommand
            ?? (inputIPAddressCommand = new RelayCommand(() =>
            {
                // The dialog receives this view model as its listener and reports back through
                // InputIPAddressCompleted or InputIPAddressCanceled.
                var dialog = new InputIPAddressDialogService();
                dialog.Show(this);
            }));

        /// <summary>
        /// WLAN Setup Wizardを起動するCommand
        /// </summary>
        public RelayCommand LaunchWlanWizCommand => launchWlanWizCommand
            ?? (launchWlanWizCommand = new RelayCommand(() =>
            {
                // Either relaunches an already downloaded wizard or starts the download dialog.
                CallWlanSetupWizard();
            }));

        /// <summary>
        /// デバイス検索情報管理リストが変更された時の処理を行う。
        /// </summary>
        private void FoundDeviceInfoDispObjCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // 未選択であれば先頭のデバイスを選択する
            if (SelectedDeviceInfo == null)
            {
                // When nothing is selected yet, an Add selects the first item, which also enables
                // Next. A Clear leaves an existing selection unchanged.
                SelectedDeviceInfo = FoundDeviceInfoDispObjCollection.FirstOrDefault();
            }
            // Any non-empty list ends the progress display early and stops the timeout timer. A
            // Clear leaves Count at 0 and skips this.
            if (FoundDeviceInfoDispObjCollection.Count > 0)
            {
                FinishProgress();
            }
        }

        /// <summary>
        /// 右トランジションボタン2がクリックされた時の処理を行う。
        /// </summary>
        /// <returns>トランジションアクション。</returns>
        public override async Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // デバイス検索サービスを停止する
            searchDeviceService.Stop();
            // Records that the user left this step backwards.
            HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.Backward;

            return TransitionActionType.Normal;
        }

        /// <summary>
        /// 右トランジションボタン3がクリックされた時の処理を行う。
        /// </summary>
        /// <returns>トランジションアクション。</returns>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // デバイス検索サービスを停止する
            searchDeviceService.Stop();

            // デバイス検索で見つかった機器がBPlusサポートの場合はSubscription状態を更新する
            if (SetupInformationContainer.ServiceInfoManager.IsServiceSupported() &&
                 SelectedDeviceInfo.FoundDeviceInfo.ConnectionType == ConnectionTypes.BackgroundUSB)
            {
                // Only background-USB devices get this refresh, and only when the service is
                // supported, so subscription data is current before the next view is chosen and
                // the status is logged.
                await SelectedDeviceInfo.FoundDeviceInfo.UpdateSubscriptionCapability();
            }

            // NextViewID returns this field, so it must be assigned before this handler returns.
            nextID = CheckNextViewID(SelectedDeviceInfo.FoundDeviceInfo);
            // Publishes the choice to the shared container for later views.
            SetupInformationContainer.SelectedDeviceInfo = SelectedDeviceInfo.FoundDeviceInfo;
            // Writes service availability and subscription flags for the chosen device to the
            // debug log.
            WriteLogOfServiceStatus(SetupInformationContainer.SelectedDeviceInfo);

            // Reverses the false value set when the view loaded.
            SetupLogInformation.Instance.SetIsSuccessDeviceDetectLog(true);
            // A wireless user selection is logged as Wireless whatever the connection type.
            // Otherwise background USB is logged as NetworkOverUSB, and every other type,
            // including USBTMCPrinter, is logged as Wired.
            if (SelectedInterfaceType == SearchInterfaceType.Wireless)
            {
                SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.Wireless;
            }
            else if (SelectedDeviceInfo.FoundDeviceInfo.ConnectionType == ConnectionTypes.BackgroundUSB)
            {
                SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.NetworkOverUSB;
            }
            else
            {
                SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.Wired;
            }

            // 選択したデバイスがBPlusSetupのサポートの可否をログに出力
            var isServiceTarget = SetupInformationContainer.ServiceInfoManager
                .ShouldBenefitServiceSetup(SelectedDeviceInfo.FoundDeviceInfo);
            // Records whether the chosen device qualifies for the benefit-service setup.
            SetupLogInformation.Instance.SetIsServiceTargetDeviceLog(isServiceTarget);

            // Marks this step as completed successfully before the normal transition.
            HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.Succeeded;
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// フィールド値からデバイスのサポート機能の可否をログに出力。
        /// </summary>
        /// <param name="selectedDevice">選択したデバイス。</param>
        private void WriteLogOfServiceStatus(FoundDeviceInfo selectedDevice)
        {
            // Capabilities come from the service manager for this specific device.
            var serviceStatus = SetupInformationContainer.ServiceInfoManager
                .GetServiceCapability(selectedDevice);
            // "B+ Supported" is true when either the BPlus or the EuBPlus flag is set. The
            // "joined" lines read ServicesList, which StandardSearch fills from BPlusSetUpService
            // before adding a device.
            var msg = "\n############ Write Service Status Info Start ############\n"
                    + $"ModelName: {selectedDevice.ModelName}\n"
                    + $"SerialNumber: {selectedDevice.SerialNumber}\n\n"
                    + $"<Availability>\n"
                    + $"B+ Supported: {serviceStatus.IsSupportedBPlus || serviceStatus.IsSupportedEuBPlus}\n"
                    + $"B1 or Ecopro Supported(old): {serviceStatus.IsSupportedEasySetup}\n"
                    + $"B1 Supported(FullWebView): {SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported()}\n"
                    + $"EcoPro Supported(FullWebView): {serviceStatus.IsSupportedEcoproBenefit}\n"
                    + $"\n<Subscription>\n"
                    + $"B+ joined: {selectedDevice.ServicesList.Contains(ServiceType.BPlus)}\n"
                    + $"B1 joined: {selectedDevice.ServicesList.Contains(ServiceType.SupplyBenefit)}\n"
                    + $"Ecopro joined: {selectedDevice.ServicesList.Contains(ServiceType.EcoProBenefit)}\n"
                    + "############ Write Service Status Info End ############\n";
            // Writes at debug level only.
            Core.Log.DebugLog.WriteLog(msg, Core.Log.DebugLog.LogTypeDebug);
        }

        #region SearchDeviceTask

        /// <summary>
        /// デバイス検索処理。
        /// </summary>
        /// <param name="unicastTarget">ユニキャスト検索対象の機器のIPアドレス。nullの場合はローカルサブネット内を探索する。</param>
        private async Task UpdateFoundDeviceInfoDispObjCollection(IPAddress unicastTarget = null)
        {
            // Stops any earlier search before replacing the service, so a retry or an IP entry
            // starts with a fresh service and an empty list.
            searchDeviceService?.Stop();
            // Clear raises a Reset. The change handler neither ends progress, because Count is 0,
            // nor replaces an existing selection.
            FoundDeviceInfoDispObjCollection.Clear();
            searchDeviceService = new SearchDeviceService();

            // Shows progress and starts the 60-second timer before any result can arrive.
            StartProgress();
            // Only these model names are admitted by either search path.
            var specificModelNameList = SetupInformationContainer.SelectedProduct.Product.DeviceList;

            // A null target means a subnet and USB scan. Background USB is always searched, and
            // USB printers are added only for the wired/USB choice. Wireless gives
            // [BackgroundUSB], and WiredOrUSB gives [BackgroundUSB, USBTMCPrinter].
            if (unicastTarget == null)
            {
                // 有線またはUSBが選択されている場合はUSBも探索対象にする
                var connections = new List<ConnectionTypes> { ConnectionTypes.BackgroundUSB };
                if (SetupInformationContainer.SelectedInterfaceType == SearchInterfaceType.WiredOrUSB)
                {
                    connections.Add(ConnectionTypes.USBTMCPrinter);
                }
                await StandardSearch(specificModelNameList, connections);
            }
            else
            {
                // A given address searches only that host.
                await UnicastSearch(specificModelNameList, unicastTarget);
            }
        }

        #endregion SearchDeviceTask

        /// <summary>
        /// ローカルサブネット内デバイス探索処理。
        /// </summary>
        /// <param name="modelNameList">探索対象モデル名称リスト</param>
        /// <param name="connections">探索ネットワークのリスト（USB or LAN or BackgroundUSB）</param>
        private async Task StandardSearch(List<string> modelNameList, List<ConnectionTypes> connections)
        {
            //バーチャルデバイスの追加
            foreach (string modelName in modelNameList)
            {
                // Debug-configured virtual devices are listed before real devices, one check per
                // allowed model name.
                FoundDeviceInfo deviceInfo = GetVirtualDeviceInfo(modelName);
                if (deviceInfo != null)
                {
                    // The observable collection is bound to the view, so changes go through the UI
                    // dispatcher. CheckBeginInvokeOnUI runs directly when already on the UI thread
                    // and otherwise queues the call asynchronously.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        FoundDeviceInfoDispObjCollection.Add(new FoundDeviceInfoDispObj(deviceInfo));
                    });
                }
            }

            //実機デバイスの探索
            await searchDeviceService.Start(async d =>
            {
                // The match is exact but case-insensitive on the model name without its vendor
                // prefix. A device with no match is ignored.
                string targetModelName = modelNameList?
                            .FirstOrDefault(x => string.Equals(d.ModelNameWithoutVendorName, x,
                                StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrEmpty(targetModelName))
                {
                    // Initial Setup情報を取得し、追加対象か否かを判定
                    await d.UpdateDeviceInitialSetupState();
                    // Devices whose initial-setup state has not started or has no data are dropped
                    // here, except USB printers without bridge support.
                    if (!CanAddDeviceWithDeviceSetupState(d))
                    {
                        return;
                    }

                    // DeviceSetupGuideCapabilityを取得
                    await d.UpdateDeviceSetupGuideCapability();

                    // ネットワークインターフェースのタイプが選択されたインターフェースと一致するか確認する
                    if (d.ConnectionType == ConnectionTypes.BackgroundUSB)
                    {
                        // Only background-USB devices are asked for their network interface type,
                        // and they are kept only when it agrees with the user's wired/wireless
                        // choice.
                        var result = await new DeviceInterfaceService(d).GetNetworkInterfaceType();
                        if (!IsConditionMatch(result, SetupInformationContainer.SelectedInterfaceType))
                        {
                            return;
                        }
                    }

                    // 重複チェック
                    if (FoundDeviceInfoDispObjCollection.Any(e => e.FoundDeviceInfo.Equals(d)))
                    {
                        // The duplicate test uses FoundDeviceInfo.Equals against entries already
                        // in the list.
                        return;
                    }

                    // BOLデバイス情報と、Serviceの連携状態と、リンク状態と、BOC登録状態の更新
                    var bplusService = new BPlusSetUpService(d, SetupInformationContainer.ServiceInfoManager.GetServiceCapability(d));
                    d.ServicesList = await bplusService.GetServiceStatus();
                    d.LinkStatus = await bplusService.GetLinkStatus();
                    d.IsBocRegistered = bplusService.CheckBocRegisterStatus();

                    // The display object is built on the callback thread, and only the Add is
                    // posted to the UI thread.
                    var dispObj = new FoundDeviceInfoDispObj(d);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        FoundDeviceInfoDispObjCollection.Add(dispObj);
                    });
                }
            }, connections, modelNameList);
        }

        /// <summary>
        /// ネットワークインターフェースとタイプの条件が一致するかどうか
        /// </summary>
        /// <param name="inquiry">Printer側の応答のタイプ(有線/無線)</param>
        /// <param name="userSelected">ユーザーが選択したタイプ(有線/無線)</param>
        /// <returns>true: 一致、false: 不一致</returns>
        private bool IsConditionMatch(NetworkInterfaceTypes inquiry, SearchInterfaceType userSelected)
        {
          // True only for a wireless reply with the Wireless choice, or an "Others" reply with the
          // WiredOrUSB choice. A wireless reply under WiredOrUSB gives false.
          return (inquiry == NetworkInterfaceTypes.IEEE802_11_PWLAN &&
                    userSelected == SearchInterfaceType.Wireless)
                || (inquiry == NetworkInterfaceTypes.Others &&
                    userSelected == SearchInterfaceType.WiredOrUSB);
        }

        /// <summary>
        /// ユニキャスト探索処理。
        /// </summary>
        /// <param name="modelNameList">探索対象モデル名称リスト</param>
        /// <param name="ipAddr">探索対象IPアドレス</param>
        private async Task UnicastSearch(List<string> modelNameList, IPAddress ipAddr)
        {
            // ユーザーが指定してきたIPアドレスのプレースホルダーのDeviceを追加する
            var f = new FoundDeviceInfoDispObj(new FoundDeviceInfo(
                    modelName: modelNameList?.FirstOrDefault() ?? string.Empty,
                    nodeName: null, ipAddress: ipAddr.ToString(), serialNumber: null,
                    macAddress: null, location: null, 0, 0, ConnectionTypes.BackgroundUSB, false, false, null),
                true);
            // The list was just cleared, so this placeholder is the first item. Adding it fires
            // the change handler, which selects it if nothing is selected and ends progress at
            // once, so the user sees the entered address immediately.
            FoundDeviceInfoDispObjCollection.Add(f);

            // The unicast search is restricted to the single entered address and the same model
            // list.
            await searchDeviceService.StartNetworkUnicast(async d =>
            {
                string targetModelName = modelNameList
                            ?.FirstOrDefault(x => string.Equals(d.ModelNameWithoutVendorName, x,
                                StringComparison.OrdinalIgnoreCase));

                // Uses the same model-name and setup-state filters as StandardSearch, but makes no
                // interface, duplicate or service-status checks.
                if (!string.IsNullOrEmpty(targetModelName))
                {
                    // Initial Setup情報を取得し、追加対象か否かを判定
                    await d.UpdateDeviceInitialSetupState();
                    if (!CanAddDeviceWithDeviceSetupState(d))
                    {
                        return;
                    }

                    // DeviceSetupGuideCapabilityを取得
                    await d.UpdateDeviceSetupGuideCapability();

                    // プレースホルダーのDeviceを見つかったデバイスで上書きする
                    var placeholder = FoundDeviceInfoDispObjCollection.FirstOrDefault();
                    // Overwrites the first list item, which is the placeholder added above, with
                    // the real device data.
                    placeholder?.Update(d, true);
                }
            }, unicastTargets: new List<IPAddress> { ipAddr }, specificModelNameList: modelNameList);

        }

        /// <summary>
        /// Returns a debug virtual device when the configured model name contains the target name,
        /// case-insensitively. A configured "Model-100" matches a target of "Model-10".
        /// </summary>
        private FoundDeviceInfo GetVirtualDeviceInfo(string targetModelName)
        {
            // If the settings, the debug section or the virtual-device entry is absent, the chain
            // yields null and the method returns null.
            VirtualDeviceInformationData virtualDeviceInfo = ApplicationService.Instance.Settings?.DebugInformation?.VirtualDeviceInformation;
            if (virtualDeviceInfo != null)
            {
                string modelName = virtualDeviceInfo.ModelName;
                if (!string.IsNullOrEmpty(modelName) &&
                    modelName.IndexOf(targetModelName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // A non-empty USB port makes the virtual device a USB printer; otherwise it is
                    // treated as background USB.
                    ConnectionTypes connectionType = !string.IsNullOrEmpty(virtualDeviceInfo.UsbPort) ?
                        ConnectionTypes.USBTMCPrinter : ConnectionTypes.BackgroundUSB;

                    // The panel type is fixed at TwoLine, and the interface and DHCP flags are
                    // fixed at false, whatever the settings say.
                    FoundDeviceInfo deviceInfo = new FoundDeviceInfo(
                        modelName: modelName,
                        nodeName: virtualDeviceInfo.NodeName,
                        ipAddress: virtualDeviceInfo.IPAddress,
                        serialNumber: virtualDeviceInfo.SerialNumber,
                        macAddress: virtualDeviceInfo.MACAddress,
                        location: virtualDeviceInfo.Location,
                        vendorID: virtualDeviceInfo.VendorID,
                        productID: virtualDeviceInfo.ProductID,
                        connectionType: connectionType,
                        isPrimaryNetworkInterface: false,
                        dhcpEnable: false, null)
                    {
                        PanelTypes = PanelTypes.TwoLine
                    };
                    return deviceInfo;
                }
            }
            return null;
        }

        private void CallWlanSetupWizard()
        {
            // A stored control service means the wizard was already downloaded, so it is just run
            // again.
            if (WlanSetupWizardAlredyDownloads())
            {
                // 既にDLしてあったら起動する
                SetupInformationContainer.WlanWizardControlService.ReExecute();
            }
            else
            {
                // DLしてないならDLからスタート
                SetupLogInformation.Instance.SetIsDownloadedWlanWizardLog(true);
                // The download dialog reports through ProgressCompleted, which stores the control
                // service so the next call takes the relaunch branch.
                var dialog = new WlanSetupWizardDownloadDialogService();
                dialog.Show(this, SetupInformationContainer);
            }
        }

        private bool WlanSetupWizardAlredyDownloads()
        {
            // Downloaded state is inferred solely from whether the container holds a control
            // service.
            return SetupInformationContainer.WlanWizardControlService != null;
        }

        /// <summary>
        /// USB printers without bridge support are always admitted. Any other device needs both its
        /// start and completion setup states to be something other than NoData or NotStarted, so
        /// Start=Found with Comp=NotStarted is rejected.
        /// </summary>
        private bool CanAddDeviceWithDeviceSetupState(FoundDeviceInfo info)
        {
            //MFWiFi機能無しの場合はPPD以前に無線以外の製品
            if ((info.ConnectionType == ConnectionTypes.USBTMCPrinter) && (info.IsBridgeSupported == false))
            {
                return true;
            }

            // The start state is checked first; only when it is neither NoData nor NotStarted does
            // the completion state decide.
            switch (info.DeviceSetupStartState)
            {
                case DeviceInitialSetupState.NoData:
                case DeviceInitialSetupState.NotStarted:
                    {
                        return false;
                    }
                default:
                    {
                        switch (info.DeviceSetupCompState)
                        {
                            case DeviceInitialSetupState.NoData:
                            case DeviceInitialSetupState.NotStarted:
                                {
                                    return false;
                                }
                            default:
                                {
                                    return true;
                                }
                        }
                    }
            }

        }

        private SubViewID CheckNextViewID(FoundDeviceInfo info)
        {
            // Initial Setup情報に応じて、Nextボタン押下後の遷移先画面を切り替える
            SubViewID result;

            // Completed in either state wins first, so Start=NotFound with Comp=Completed still
            // goes to Select Software.
            if (info.DeviceSetupStartState == DeviceInitialSetupState.Completed ||
                info.DeviceSetupCompState == DeviceInitialSetupState.Completed)
            {
                // 遷移先がSelect Softwareなので、別途Sub Scription状態を更新
                result = SubViewID.SelectSoftwareView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.Found &&
                info.DeviceSetupCompState == DeviceInitialSetupState.Found)
            {
                result = SubViewID.SelectSoftwareView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.Found &&
                info.DeviceSetupCompState == DeviceInitialSetupState.NotFound)
            {
                // The start marker was found without the completion marker, so the user is sent to
                // the initial-setup guidance.
                result = SubViewID.InitialSetupGuidanceView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.NotFound &&
                info.DeviceSetupCompState == DeviceInitialSetupState.NotFound)
            {
                // Neither marker was found, so the admin password step comes next.
                result = SubViewID.SetAdminPasswordView;
            }
            else
            {
                // Every other combination falls back to Select Software.
                result = SubViewID.SelectSoftwareView;
            }
            return result;
        }

        #region private method

        /// <summary>
        /// 進捗表示を開始する
        /// </summary>
        private void StartProgress()
        {
            // Switches the view to the progress display and starts the timeout count for the
            // current search.
            DeviceSearchState = DeviceSearchStateType.Progress;
            timer.Start();
        }

        /// <summary>
        /// 進捗表示を終了して結果表示をする
        /// </summary>
        private void FinishProgress()
        {
            // Called from both the timer thread and the collection handler; the Enabled check
            // keeps an already stopped timer untouched.
            DeviceSearchState = DeviceSearchStateType.ListView;
            if (timer.Enabled)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// ボタン活性状態をfalseにし、カーソルを砂時計に
        /// </summary>
        private void DisableMouseState()
        {
            // Disables both Back and Next while the wait cursor is shown.
            RTrans3Button.IsEnabled = false;
            RTrans2Button.IsEnabled = false;

            // Mouse.OverrideCursor must be set on the UI thread, so the application dispatcher is
            // checked first.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                // 別のスレッドであれば、Invokeでスレッドを移さなければならない
                dispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Wait;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        /// <summary>
        /// ボタン活性状態をtrueにし、カーソルを矢印に
        /// </summary>
        private void EnableMouseState()
        {
            // Re-enables Back and Next, including Next even when no device is selected.
            RTrans3Button.IsEnabled = true;
            RTrans2Button.IsEnabled = true;

            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                // 別のスレッドであれば、Invokeでスレッドを移さなければならない
                dispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Arrow;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        #endregion private method

        /// <summary>
        /// IPの入力決定動作をしたときの通知。
        /// </summary>
        /// <param name="dialogService">ダイアログサービス</param>
        /// <param name="ipAddr">入力されたIPアドレス</param>
        public async Task InputIPAddressCompleted(InputIPAddressDialogService dialogService, IPAddress ipAddr)
        {
            // The dialog is closed before the search starts, so progress is shown in this view.
            dialogService.Dismiss();
            // A non-null address takes the unicast branch.
            await UpdateFoundDeviceInfoDispObjCollection(ipAddr);
        }

        /// <summary>
        /// IPの入力をキャンセルしたときの通知。
        /// </summary>
        /// <param name="dialogService">ダイアログサービス</param>
        public void InputIPAddressCanceled(InputIPAddressDialogService dialogService)
        {
            // Cancelling only closes the dialog; the current list and search are left as they are.
            dialogService.Dismiss();
        }

        /// <summary>
        /// WLAN Setup Wizard DL画面での処理完了通知。
        /// </summary>
        /// <param name="dialogService">ダイアログサービス</param>
        public void ProgressCompleted(WlanSetupWizardDownloadDialogService dialogService, WlanWizardControlBaseService wlanControlService)
        {
            dialogService.Dismiss();
            // Storing the service makes WlanSetupWizardAlredyDownloads return true, so the next
            // wizard command relaunches instead of downloading.
            this.SetupInformationContainer.WlanWizardControlService = wlanControlService;
        }

        /// <summary>
        /// WLAN Setup Wizard DL画面でエラー発生通知。
        /// </summary>
        /// <param name="dialogService"ダイアログサービス</param>
        public void ProgressErrorOccured(WlanSetupWizardDownloadDialogService dialogService)
        {
            // On a download error the dialog is closed and no control service is stored, so the
            // next attempt downloads again.
            dialogService.Dismiss();
        }

        /// <summary>
        /// WLAN Setup Wizard DL画面での処理中断通知。
        /// </summary>
        /// <param name="dialogService">ダイアログサービス</param>
        public void ProgressCanceled(WlanSetupWizardDownloadDialogService dialogService)
        {
            // Cancelling also leaves the control service unset.
            dialogService.Dismiss();
        }
        #endregion method
    }
}
