/*
 * Shows the B+ enrollment web page and uses the page's answer to pick the next setup view.
 * Initialize registers a result callback with BPlusSetUpService, then on a first try or a retry
 * loads the returned URL into the WebView. Before the page loads, it checks whether an account
 * link already exists and stores that in alreadyLinked. The callback later reads alreadyLinked to
 * choose between the link step and the BPSS API step. The callback and the listener-failure path
 * both set nextViewID and then ViewState Next. WriteLogWithExit records the login outcome and
 * closes the setup log when no Enroll or NotEnroll answer arrived.
 */
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class BPlusEnrollViewModel : WebViewLayoutViewModelBase
    {
        /// <summary>
        /// Starting value only; Initialize replaces it, first with GetNextPage on a fresh load and
        /// then from the callback.
        /// </summary>
        SubViewID nextViewID = SubViewID.SupplyBenefitView;

        public BPlusEnrollViewModel(SetupInformationContainer container) : base(container, NavigationStepID.CreateAccount)
        {
           
        }
        /// <summary>
        /// Created on the first Initialize and reused after that, so retries keep talking to the
        /// same service instance.
        /// </summary>
        private BPlusSetUpService bPulsSetUpService;
        /// <summary>
        /// Read inside the enroll callback. Enroll or AlreadyEnrolled goes to BPlusBOCBOLLinkView
        /// when this is false and to BpssApiCallView when it is true.
        /// </summary>
        private bool alreadyLinked = false;
        public override SubViewID ViewID => SubViewID.BplusEnrollView;

        public override SubViewID NextViewID => nextViewID;

        public override SubViewID BackViewID => SubViewID.Undefined;

        public override Microsoft.Web.WebView2.Wpf.WebView2 WebViewPage { get; set; } = new Microsoft.Web.WebView2.Wpf.WebView2();

        internal async override Task Initialize()
        {
            isSucessed = false;
            ViewState = ViewStateType.Waiting;
            AppLangID langID = SetupInformationContainer.SelectedLangID;
            string country = EnvironmentService.GetEnvironmentInfo().CountryCode;
            FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            var serviceInfo = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);

            bPulsSetUpService = bPulsSetUpService ?? new BPlusSetUpService(deviceInfo, serviceInfo);
            SetupService = bPulsSetUpService;
            SetupInformationContainer.ShouldShowCreateAccountStepAfterAccountCreated = true;
            // The callback runs when the page reports a choice. Every branch sets nextViewID and
            // ends by setting ViewState Next, which moves the flow on.
            var listeningResult = await ((BPlusSetUpService)SetupService).GetBplusEnrollPageAsync((result) => {
                bool success = result == BplusEnrollResult.Enroll || result == BplusEnrollResult.NotEnroll;
                switch (result)
                {
                    case BplusEnrollResult.Enroll:
                        // Only Enroll and NotEnroll set isSucessed, and WriteLogWithExit reads it.
                        isSucessed = true;
                        BplusServiceSetupLogInformation.Instance.BenefitPageResult = BplusServiceSetupLogInformation.ResultType.Passed;
                        BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                        // BPSS API call is the default. Without an existing link, the link view
                        // comes first.
                        nextViewID = SubViewID.BpssApiCallView;
                        if (!alreadyLinked)
                        {
                            nextViewID = SubViewID.BPlusBOCBOLLinkView;
                        } else
                        {
                            BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                        }
                        
                        break;
                    case BplusEnrollResult.NotEnroll:
                        isSucessed = true;
                        BplusServiceSetupLogInformation.Instance.BenefitPageResult = BplusServiceSetupLogInformation.ResultType.Cancel;
                        BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                        nextViewID = GetNextPage();
                        break;
                    case BplusEnrollResult.AlreadyEnrolled:
                        BplusServiceSetupLogInformation.Instance.BenefitPageResult = BplusServiceSetupLogInformation.ResultType.Passed;
                        BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                        // BpssApiCallViewModel.Initialize reads this flag and moves straight on
                        // without loading its page.
                        SetupInformationContainer.ShouldSkipBPSS = true;
                        nextViewID = SubViewID.BpssApiCallView;
                        if (!alreadyLinked)
                        {
                            nextViewID = SubViewID.BPlusBOCBOLLinkView;
                        }
                        else
                        {
                            BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                        }
                        break;
                    // Any unrecognised result falls back to the same benefit-or-complete choice
                    // used when listening fails.
                    case BplusEnrollResult.Undefined:
                    default:
                        nextViewID = GetNextPage();
                        break;
                }
                ViewState = ViewStateType.Next;
                return;

            }, country, langID);
            // If no listener could be started, the page is never shown. The flow continues to the
            // benefit view or the completion view.
            if(listeningResult.State != ServiceListenState.Success)
            {
                nextViewID = GetNextPage();
                ViewState = ViewStateType.Next;
                return;
            }

            DebugLog.WriteLog($"WebView: {ViewID}  CreateUrlAndStartListeningResult: " +
                       $"{listeningResult.Url}", DebugLog.LogTypeTrace);


            // The page is loaded only on the first attempt or when a retry was requested.
            // Otherwise only the callback is re-registered.
            if (firstTry || isNeedRetry)
            {
                // Sets a fallback so that leaving the page without any callback still has a
                // defined next view.
                nextViewID = GetNextPage();
                isNeedRetry = false;
                await InitializeWebView();
                // The callback may already have set Next while the WebView was initializing. In
                // that case the page is not loaded.
                if (ViewState != ViewStateType.Next)
                {
                    try
                    {
                        BplusServiceSetupLogInformation.Instance.OnSetupStepStart(BplusServiceSetupLogInformation.LogSetupStep.Bplus);
                        // isNeedRetry was cleared before InitializeWebView. The link and token
                        // checks are skipped only if it was set again during that await.
                        if(!isNeedRetry)
                        {
                            // Has to finish before Source is set, because the callback reads
                            // alreadyLinked.
                            alreadyLinked = await SetupService.CheckBocZaldenoLink();
                            await bPulsSetUpService.CheckExistAccountToken();
                        }
                        DisplayTimeWathcer = BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime;
                        LoadTimeWathcer = BplusServiceSetupLogInformation.Instance.BenefitPageLoadingTime;
                        // The load timer starts just before navigation so that the measured
                        // loading time covers the page load.
                        LoadTimeWathcer.StartTimeMeasure();
                        WebViewPage.Source = new Uri(listeningResult.Url);
                    }
                    catch (Exception e)
                    {
                        // new Uri throws on a malformed or null URL. That failure puts the view
                        // into the Error state instead of escaping Initialize.
                        DebugLog.WriteLog("Failed Create Uri (BplusEnrollPageUrl) : "+ e.Message, DebugLog.LogTypeCritical);
                        ViewState = ViewStateType.Error;
                    }

                }
            }
        }

        /// <summary>
        /// Example: benefit setup needed and SupplyBenefitView supported gives SupplyBenefitView;
        /// needed but not supported gives BenefitView; not needed gives SetupCompleteView.
        /// </summary>
        private SubViewID GetNextPage()
        {
            if (SetupInformationContainer.ServiceInfoManager.ShouldBenefitServiceSetup(SetupInformationContainer.SelectedDeviceInfo))
            {
                if (!SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported())
                {
                    return SubViewID.BenefitView;
                } else
                {
                    return SubViewID.SupplyBenefitView;
                }
            }
            else
            {
                return SubViewID.SetupCompleteView;
            }
        }

        internal async override Task WriteLogWithExit()
        {
            // The setup log is finished here only when no Enroll or NotEnroll answer arrived. The
            // benefit result is marked NoEvent first.
            BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(isSucessed);

            if (!isSucessed)
            {
                BplusServiceSetupLogInformation.Instance.BenefitPageResult = BplusServiceSetupLogInformation.ResultType.NoEvent;
                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(SetupInformationContainer.SelectedDeviceInfo, SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);
            }
        }
    }

}
