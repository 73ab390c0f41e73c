/*
 * Runs the wizard's final screen. On load it shows a mobile-app QR code where enabled, checks for
 * network printers whether the device's BOC log setting can be forced, and sends consent
 * information. Pressing Close applies the chosen BOC setting and then launches follow-up tools in
 * a fixed order. bocLogService, BocSettingsCanBeChanged and bocLogSendable are the shared state:
 * the load path creates the service and sets the flag, the switch dialog updates bocLogSendable,
 * and the Close handler reads all three.
 */
using EasySetup.App.Model;
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ConsentManagement;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{

    /// <summary>
    /// 設定完了画面のViewModel
    /// </summary>
    public class SetupCompleteViewModel : NavigationLayoutViewModelBase, IBocLogSwitchDialogListener
    {
        public override SubViewID ViewID => SubViewID.SetupCompleteView;

        /// <summary>
        /// Both targets are Undefined. Close is the only visible button, and IsWindowCloseEnabled
        /// returns false.
        /// </summary>
        public override SubViewID NextViewID => SubViewID.Undefined;

        public override SubViewID BackViewID => SubViewID.Undefined;

        public override string ViewTitleName
        {
            get { return Resources.SETUP_COMPLETE_VIEW_TITLE; }
            protected set { }
        }

        public override bool IsWindowCloseEnabled
        {
            get { return false; }
            protected set { }
        }

        public override TransitionButtonDispObj RTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public override TransitionButtonDispObj RTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Close, isVisible: true, isEnabled: true);

        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public override TransitionButtonDispObj LTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public bool MobileAppAvailability
        {
            get
            {
                return mobileAppAvailability;
            }
            set
            {
                if(mobileAppAvailability != value)
                {
                    mobileAppAvailability = value;
                    RaisePropertyChanged(() => MobileAppAvailability);
                }
            }
        }

        public ImageSource QRCodeImage
        {
            get
            {
                return qRCodeImage;
            }
            set
            {
                if(qRCodeImage != value)
                {
                    qRCodeImage = value;
                    RaisePropertyChanged(() => QRCodeImage);
                }
            }
        }

        public bool BocSettingsCanBeChanged
        {
            get
            {
                return bocSettingsCanBeChanged;
            }
            set
            {
                if(bocSettingsCanBeChanged != value)
                {
                    bocSettingsCanBeChanged = value;
                    RaisePropertyChanged(() => BocSettingsCanBeChanged);
                }
            }
        }

        /// <summary>
        /// Created once and cached in its field. Loading first fills the screen state and then
        /// sends the consent data, in that order.
        /// </summary>
        public RelayCommand ViewLoadedCommand
            => viewLoadedCommand
            ?? (viewLoadedCommand = new RelayCommand(async () =>
            {
                //viewの表示
                await InitializeOnViewLoaded();
                await SendAgreementInfo();
            }));

        /// <summary>
        /// Opens the switch dialog with the current choice; the answer comes back through
        /// BocLogSwitchCompleted.
        /// </summary>
        public RelayCommand BocLogChangeCommand
            => bocLogChangeCommand
            ?? (bocLogChangeCommand = new RelayCommand(() =>
            {
                var dialogService = new BocLogSwitchDialogService();
                dialogService.Show(this, bocLogSendable);
            }));

        public RelayCommand PrivacyPolicyCommand =>
            privacyPolicyCommand
            ?? (privacyPolicyCommand = new RelayCommand(()=>
            {
                // Missing settings or an empty URL leave the command doing nothing.
                var url = ApplicationService.Instance.Settings.WebUrlInformation?.PrivacyPolicyURL;
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }));

        /// <summary>
        /// モバイルアプリケーションの利用が有効か
        /// </summary>
        private bool mobileAppAvailability;

        /// <summary>
        /// モバイルアプリケーションを起動するQRコード画像
        /// </summary>
        private ImageSource qRCodeImage;

        /// <summary>
        /// BOCログ情報送信以下の設定が可能な状態か
        /// </summary>
        private bool bocSettingsCanBeChanged;
        private RelayCommand viewLoadedCommand;
        private RelayCommand bocLogChangeCommand;
        private RelayCommand privacyPolicyCommand;
        /// <summary>
        /// Starts from the default given by GeoInfoService and changes only through
        /// BocLogSwitchCompleted.
        /// </summary>
        private bool bocLogSendable = GeoInfoService.IsSendInfomationDefault();
        /// <summary>
        /// Assigned only in IsBOCSettingsCanBeChanged. BocSettingsCanBeChanged can become true only
        /// through that call, so ChangeDeviceBocLogSetting's use of this field is guarded by the
        /// flag.
        /// </summary>
        private BocLogService bocLogService;


        public SetupCompleteViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.SetupCompleted)
        {
        }

        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // Disabled before the awaited steps and not re-enabled here.
            RTrans3Button.IsEnabled = false;
            // The device setting is written and the firmware tool awaited before the remaining
            // launches, which are synchronous calls.
            await ChangeDeviceBocLogSetting();
            await LaunchFirmUpdateToolIfNeeded();
            LaunchLot4FileIfNeeded();
            LaundhThankyouPage();
            LaunchStatusMonitorIfNeeded();
            LaunchIPringandScanIfNeeded();
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// viewが表示された時点で実行される処理
        /// </summary>
        private async Task InitializeOnViewLoaded()
        {
            if(DefaultSettingService.Instance.MobileAppLinkFunctionAvaiable)
            {
                // Missing package info counts as unavailable.
                MobileAppAvailability = SetupInformationContainer.FullPackageModelInfo?.MobileAppAvailability ?? false;
                if(MobileAppAvailability)
                {
                    // Keeps an existing image, so loading the view again does not rebuild the QR
                    // code.
                    QRCodeImage = QRCodeImage ?? MobilAppInductionService.GetQRCodeImage(SetupInformationContainer.SelectedDeviceInfo.ModelNameWithoutVendorName);
                }
            }
            // BOCログ情報の強要設定機能は、接続タイプがネットワークのプリンタの場合のみ利用できる。
            if(SetupInformationContainer.SelectedDeviceInfo.ConnectionType != ConnectionTypes.Network)
                return;

            // With the feature off, the device is not queried and the flag is false. Non-network
            // devices return early above, so their flag stays at its default false.
            BocSettingsCanBeChanged =
                DefaultSettingService.Instance.BOCLogSwitchFunctionAvaiable
                ? await IsBOCSettingsCanBeChanged()
                : false;
        }

        /// <summary>
        /// ウィジットの情報を開示する同意情報をプリンタ本体が保持しているかを問い合わせる。
        /// </summary>
        private async Task<bool> IsBOCSettingsCanBeChanged()
        {
            this.bocLogService = new BocLogService(SetupInformationContainer.SelectedDeviceInfo);
            await bocLogService.LoadDeviceSettings();
            return bocLogService.SettingsCanBeChanged;
        }

        /// <summary>
        /// プリンタの設定により、BOCログ情報の送信可否を個別に設定する。
        /// プリンタが同意情報を未保持である場合、設定を強要する。
        /// </summary>
        private async Task ChangeDeviceBocLogSetting()
        {
            // 強制設定を行える状態か
            if (BocSettingsCanBeChanged)
            {
                // Writes the state the user last chose, or the regional default if the dialog was
                // never used. A false result only shows an error dialog, and the Close sequence
                // continues.
                var result =
                    bocLogSendable
                    ? await bocLogService.EnableSettings()
                    : await bocLogService.DisableSettings();
                if (!result)
                {
                    new ErrorDialogService().Show(Resources.BOC_LOG_ERROR_DIALOG_VIEW_TITLE, Resources.BOC_LOG_ERROR_GUIDANCE_MESSAGE);
                }
            }
        }

        private async Task LaunchFirmUpdateToolIfNeeded()
        {
            var packageService = default(PackageControlBaseService);
            // The standard tool ID is tried first, and because of || the ODM ID is looked up only
            // if it is absent, so at most one tool runs.
            if(SetupInformationContainer.PackageControlContainer.TryGetValue(SoftwareID.FirmwareUpdateTool, out packageService)
               || SetupInformationContainer.PackageControlContainer.TryGetValue(SoftwareID.FirmwareUpdateToolOdm, out packageService))
            {
                // Awaited, so the later launches start only after this task completes.
                await packageService.RunAsync(null, new InstallOption { AppLangID = SetupInformationContainer.SelectedLangID, FoundDeviceInfo = SetupInformationContainer.SelectedDeviceInfo });
            }
        }

        private void LaunchLot4FileIfNeeded()
        {
            // Without package info the path is empty, which File.Exists rejects, so nothing opens.
            var path = SetupInformationContainer.FullPackageModelInfo?.Lot4FilePath ?? string.Empty;
            if(File.Exists(path))
            {
                try
                {
                    // Any failure to open the file is swallowed so the remaining launches still
                    // run.
                    Process.Start(path);
                }
                catch {; }
            }
        }

        private void LaundhThankyouPage()
        {
            var launcher = new ThankyouPageService(SetupInformationContainer.SelectedDeviceInfo);
            launcher.Show();
        }

        private void LaunchStatusMonitorIfNeeded()
        {
            // An unknown device type, or missing package info, skips the status monitor.
            var deviceType = SetupInformationContainer.FullPackageModelInfo?.DeviceType ?? DeviceType.Undefined;

            if (deviceType != DeviceType.Undefined)
            {
                StatusMonitorService.RunIfInstalled();
            }
        }

        private void LaunchIPringandScanIfNeeded()
        {
            if (!SetupInformationContainer.PackageControlContainer.TryGetValue(SoftwareID.iPrintAndScan, out var service))
            {
                return;
            }
            // A service registered under this ID but of another type is ignored.
            if (service is IPrintAndScanPackageControlService service2)
            {
                service2.RunIfInstalled(SetupInformationContainer.SelectedDeviceInfo);
            }
        }

        private async Task SendAgreementInfo()
        {
            // The development license server is used only when every settings level is present and
            // its flag is true; otherwise false is passed.
            var licenceManagementService = new LAMgmtService(SetupInformationContainer.SelectedDeviceInfo,
                SetupInformationContainer.SelectedLangID,
                ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.UseDevelopmentLicenseServer ?? false,
                flg: true);

            var result = await licenceManagementService.TrySendAgreementAsync();
            // The outcome is only logged at trace level; a failed send changes nothing on screen
            // and does not block Close.
            DebugLog.WriteLog("Transfer ConsentInfo Result : " + result.ResultCode, DebugLog.LogTypeTrace);

        }

        /// <summary>
        /// Dialog listener callback: it stores the choice that ChangeDeviceBocLogSetting applies
        /// when Close is pressed.
        /// </summary>
        public void BocLogSwitchCompleted(BocLogSwitchDialogService dialogService, bool sendable)
        {
            dialogService.Dismiss();
            bocLogSendable = sendable;
        }
    }
}
