/*
 * Gathers what is needed after a product is chosen: service capabilities for each device name, an
 * optional login token, a one-time install of the HTTP-to-USB bridge and, last, the download list
 * for the selected product. Load runs both when the view loads and on Retry; DownloadOnly models
 * go straight to the download list request. The results are kept in SetupInformationContainer.
 * NextViewID reads them to route to the download folder choice, the connect guidance, the
 * interface choice or the online login step. A successful download list, or one already stored by
 * an earlier pass, makes the view raise TransitionWithoutUserOperationEvent with Next instead of
 * waiting for the user.
 */
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SettingInformation;
using EasySetup.Core.SSS;
using EasySetup.Core.StatusChecker;
using EasySetup.Core.SupportWebSite;
using static EasySetup.Core.SupportWebSite.OpenSupportWebSiteService;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub
{
    public class PackageInformationServerViewModel : SubViewModelBase
    {
        /// <summary>
        /// This is set only when RunInstallerAsync reports success, so a failed install is
        /// attempted again on the next Load. It is kept per view-model instance.
        /// </summary>
        private bool bridgeInstalled = false;
        /// <summary>
        /// RequestSSSInformation checks for this prefix and adds it when missing; the trailing
        /// space separates it from the model name.
        /// </summary>
        private readonly string companyName = "Rendatix ";

        public override SubViewID ViewID => SubViewID.PackageInformationServerView;
        /// <summary>
        /// This getter has side effects: each read writes log flags and, when a token exists,
        /// starts another background log call. The generation type comes from the first device id,
        /// or from the empty string when DeviceList is empty.
        /// </summary>
        public override SubViewID NextViewID
        {
            get
            {
                string deviceId = this.SetupInformationContainer.SelectedProduct.Product.DeviceList.FirstOrDefault() ?? string.Empty;
                var modelGenerationType = ApplicationService.Instance.Settings.ModelGenerationInformation.GetModelGenerationType(deviceId);
                // V1 models skip the online and interface steps and go to the download folder choice, then download.
                if (modelGenerationType != ModelGenerationTypes.Newest && modelGenerationType == ModelGenerationTypes.DownloadOnly)
                {
                    SetupLogInformation.Instance.SetIsV1ModelLog(true);
                    return SubViewID.SelectDownloadDirectoryView;
                }

                SetupLogInformation.Instance.SetIsV1ModelLog(false);
                SetupLogInformation.Instance.SetIsDownloadedWlanWizardLog(false);

                // A model counts as service-supported when either check holds, using the
                // capabilities gathered in Load.
                bool bPlusServiceSupport = this.SetupInformationContainer.ServiceInfoManager.IsBPlusServiceSupported() 
                    || this.SetupInformationContainer.ServiceInfoManager.IsServiceOfferSupported();
                bool isTokenAvaiable = !string.IsNullOrEmpty(this.SetupInformationContainer.zaldeNoToken);

                if (isTokenAvaiable)
                {
                    // This call is not awaited, so the getter returns its route while the
                    // completion log runs on the thread pool.
                    Task.Run(async () =>
                    {
                        await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(this.SetupInformationContainer.SelectedDeviceInfo, this.SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);
                    });
                }

                // The online step is needed only when a service is supported and no token exists
                // yet. The compound OR means this getter can set ShouldShowOnlineStep to true but
                // never back to false; Load is what sets it to false once a token is obtained.
                bool showOnlineStep = bPlusServiceSupport && !isTokenAvaiable;
                this.SetupInformationContainer.ShouldShowOnlineStep |= showOnlineStep;

                if (!showOnlineStep)
                {
                    // When the stored download list has no WLAN wizard package, the interface
                    // choice is skipped and the connect guidance is shown directly.
                    if(!IsWiFiSupportModel())
                    {
                        return SubViewID.ConnectGuidanceView;
                    }
                    else
                    {
                        return SubViewID.SelectInterfaceView;
                    }
                }

                return SubViewID.PreZALDENOLginView;
            }
        }

        /// <summary>
        /// With a preset model found, going back skips the model selection screen by using that
        /// screen's own BackViewID.
        /// </summary>
        public override SubViewID BackViewID
        {
            get
            {
                if (this.SetupInformationContainer.SpecifyProductFound)
                {
                    return SubViewModelContainer.Instance.Container[SubViewID.SelectModelView].BackViewID;
                }

                return SubViewID.SelectModelView;
            }
        }

        private ViewStateType viewState;

        /// <summary>
        /// A real change notifies ViewState and ViewTitleName and updates the Retry and Back
        /// buttons; assigning the current value does nothing.
        /// </summary>
        public ViewStateType ViewState
        {
            get
            {
                return viewState;
            }
            
            set
            {
                if (viewState != value)
                {
                    viewState = value;
                    RaisePropertyChanged(() => ViewState);
                    RaisePropertyChanged(() => ViewTitleName);
                    RaiseTransitionButtonState();
                }
            }
        }

        public enum ViewStateType
        {
            Undefined,
            InquiringServer,
            ConnectionSuccess,
            ConnectionFailure,
            NoSoftwareAvailable,
        }

        public override string ViewTitleName
        {
            get
            {
                switch (ViewState)
                {
                    case ViewStateType.InquiringServer:
                    {
                        return Resources.CONNECTING_SERVER_VIEW_TITLE;
                    }
                    case ViewStateType.ConnectionSuccess:
                    {
                        return string.Empty;
                    }
                    case ViewStateType.ConnectionFailure:
                    {
                        return Resources.FAILED_TO_CONNECT_SERVER_VIEW_TITLE;
                    }
                    case ViewStateType.NoSoftwareAvailable:
                    {
                        return Resources.NO_SOFTWARE_AVAIABLE_VIEW_TITLE;
                    }
                    default:
                    {
                        return string.Empty;
                    }
                }
            }

            protected set
            {
            }
        }

        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Back, true, false);
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Next, true, false);

        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Retry, true, false);
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override bool IsWindowCloseEnabled { get => true; protected set { } }

        private RelayCommand viewLoadedCommand;
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () =>
                {
                    await Load();
                }, false));
            }
        }

        /// <summary>
        /// Sets InquiringServer first. For every generation except DownloadOnly, it then clears the
        /// old capabilities, so a retry does not pile responses on top of the previous attempt's,
        /// and queries them again.
        /// </summary>
        private async Task Load()
        {
            ViewState = ViewStateType.InquiringServer;

            if (GetModelGenerationTypes() != ModelGenerationTypes.DownloadOnly)
            {
                this.SetupInformationContainer.ServiceInfoManager?.ClearCapabilities();
                await RequestSSSInformation();
                // The token branch runs only when no token was obtained earlier. A token is
                // requested only for service-supported models, and getting one turns off the
                // online step that NextViewID would otherwise add.
                if (string.IsNullOrEmpty(this.SetupInformationContainer.zaldeNoToken))
                {
                    var serviceCapability = this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(this.SetupInformationContainer.SelectedProduct?.Product?.DeviceList);
                    if (this.SetupInformationContainer.ServiceInfoManager.IsBPlusServiceSupported() || this.SetupInformationContainer.ServiceInfoManager.IsServiceOfferSupported())
                    {
                        this.SetupInformationContainer.zaldeNoToken = await new EasySetup.Core.ZALDENO.ZaldenoSetupService(null, serviceCapability).GetLoginTokenWithoutDevice(true);
                    }

                    if (!string.IsNullOrEmpty(this.SetupInformationContainer.zaldeNoToken))
                    {
                        this.SetupInformationContainer.ShouldShowOnlineStep = false;
                    }

                    // A download list stored by an earlier successful pass lets the view move on
                    // at once. This return skips both the bridge install and a new download list
                    // request, and it leaves ViewState at InquiringServer.
                    if (this.SetupInformationContainer.DownloadListRequestResult != null)
                    {
                        TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                        return;
                    }
                }

                // Reached either when a token already existed on entry or when no stored download
                // list was found.
                await InstallHttpToUsbBridge();
            }

            await RequestPackageInformation();
        }

        private RelayCommand supportLinkCommand;
        public RelayCommand SupportLinkCommand
        {
            get
            {
                return supportLinkCommand ?? (supportLinkCommand = new RelayCommand(() =>
                {
                    // Uses the first device id of the selected product; FirstOrDefault gives null
                    // when DeviceList is empty.
                    OpenSupportWebSiteService.Instance.OpenWebSite(this.SetupInformationContainer.SelectedProduct.Product.DeviceList.FirstOrDefault());
                }, false));
            }
        }

        /// <summary>
        /// The constructor leaves ViewState at Undefined, so the buttons keep their initial flags
        /// until Load sets InquiringServer.
        /// </summary>
        public PackageInformationServerViewModel(SetupInformationContainer container) : base(container)
        {
        }

        /// <summary>
        /// Retry repeats the whole Load, including the capability queries and the token step.
        /// </summary>
        public override async Task<TransitionActionType> OnLTrans1ButtonClickCommand()
        {
            await Load();

            return TransitionActionType.Normal;
        }

        /// <summary>
        /// Back stays visible here and is disabled only while inquiring. Retry is shown only while
        /// inquiring (disabled) or after a connection failure (enabled).
        /// </summary>
        private void RaiseTransitionButtonState()
        {
            switch (viewState)
            {
                case ViewStateType.InquiringServer:
                {
                    LTrans1Button.IsVisible = true;
                    LTrans1Button.IsEnabled = false;
                    RTrans2Button.IsEnabled = false;
                    break;
                }
                case ViewStateType.ConnectionFailure:
                {
                    LTrans1Button.IsVisible = true;
                    LTrans1Button.IsEnabled = true;
                    RTrans2Button.IsEnabled = true;
                    break;
                }
                default:
                {
                    LTrans1Button.IsVisible = false;
                    LTrans1Button.IsEnabled = false;
                    RTrans2Button.IsEnabled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The URL is a plain concatenation with no separator added, so BaseURL "base/" and Code
        /// "A12" give "base/A12". Success needs a full package with default file-language info; a
        /// reply without it becomes NoSoftwareAvailable. Every error code other than None is
        /// treated as a connection failure, which enables Retry.
        /// </summary>
        private async Task RequestPackageInformation()
        {
            var downloadListRequest = new DownloadListRequestService();
            var url = this.SetupInformationContainer.SelectedProduct.BaseURL + this.SetupInformationContainer.SelectedProduct.Product.Code;
            
            var response = await downloadListRequest.GetDownloadList(url);            
            switch (response.Error)
            {
                case DownloadListRequestError.None:
                {
                    var packageIfo = response.GetFullPackageInfo();
                    var fileLangInfo = packageIfo?.GetDefaultFileLanguageInfo();
                    if (fileLangInfo != null)
                    {
                        ViewState = ViewStateType.ConnectionSuccess;
                        // The result is stored only on success. Both the shortcut in Load and
                        // IsWiFiSupportModel in NextViewID read it.
                        this.SetupInformationContainer.DownloadListRequestResult = response;
                        TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                    }
                    else
                    {
                        ViewState = ViewStateType.NoSoftwareAvailable;
                    }

                    break;
                }
                case DownloadListRequestError.ConnectionFailure:
                default:
                {
                    ViewState = ViewStateType.ConnectionFailure;
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one capability request per device name of the selected product, in list order, and
        /// adds each response to the ServiceInfoManager. The country code comes from the
        /// environment and the language from the container. The combined IsServiceSupported result
        /// is then written to the setup log.
        /// </summary>
        private async Task RequestSSSInformation()
        {
            var langID = this.SetupInformationContainer.SelectedLangID;
            var productNames = this.SetupInformationContainer.SelectedProduct?.Product?.DeviceList;
            foreach (var product in productNames)
            {
                var serviceCapabilityRequest = new ServiceCapabilityRequestService();
                // A name that lacks the company prefix gets it added, so "X" is sent as "Rendatix
                // X", while "rendatix X" is sent unchanged.
                var modelName = !product.StartsWith(this.companyName, StringComparison.OrdinalIgnoreCase) ? this.companyName + product : product;

                var response = await serviceCapabilityRequest.GetServiceCapabilityResponse(
                    modelName,
                    EnvironmentService.GetEnvironmentInfo().CountryCode,
                    langID);

                this.SetupInformationContainer.ServiceInfoManager?.AddCapability(response);
            }

            var isTargetModel = this.SetupInformationContainer.ServiceInfoManager.IsServiceSupported();
            SetupLogInformation.Instance.SetIsServiceTargetModelLog(isTargetModel);
        }

        private async Task InstallHttpToUsbBridge()
        {
            if (this.bridgeInstalled)
            {
                return;
            }

            var installer = new HttpToUsbBridgeInstallService();
            this.bridgeInstalled = await installer.RunInstallerAsync();
        }

        /// <summary>
        /// Uses the same lookup as the start of NextViewID: the first device id, or the empty
        /// string when there is none.
        /// </summary>
        private ModelGenerationTypes GetModelGenerationTypes()
        {
            var deviceId = this.SetupInformationContainer.SelectedProduct.Product.DeviceList.FirstOrDefault() ?? string.Empty;
            return ApplicationService.Instance.Settings.ModelGenerationInformation.GetModelGenerationType(deviceId);
        }

        /// <summary>
        /// Returns true when either the WLAN wizard package or its ODM variant has a non-empty
        /// default download URL, and false when no download list is stored yet.
        /// </summary>
        private bool IsWiFiSupportModel()
        {
            bool result = false;

            if(!string.IsNullOrEmpty(this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizPackageInfo()?.GetDefaultFileLanguageInfo()?.URL))
            {
                result = true;
                return result;
            }
            
            if(!string.IsNullOrEmpty(this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizOdmPackageInfo()?.GetDefaultFileLanguageInfo()?.URL))
            {
                result = true;
                return result;
            }

            return result;
        }
    }
}
