/*
 * Shows the supply benefit page and acts on the reader's choice between buying supplies and
 * automatic fulfillment. Initialize marks the container as being in the supply-benefit flow and
 * registers a callback with BPlusSetUpService. It loads the page on a first try or a retry, after
 * the account token check. Buysupplies opens the online shop URL and completes the step, keeping
 * SetupCompleteView as the next view. Autofulfill routes to BOCBOLLinkView. WriteLogWithExit
 * records the outcome and closes the setup log when the flow ends here.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class SupplyBenefitViewModel : WebViewLayoutViewModelBase
    {
        /// <summary>
        /// SetupCompleteView is the default. Only an Autofulfill choice changes it.
        /// </summary>
        SubViewID nextViewID = SubViewID.SetupCompleteView;
        public SupplyBenefitViewModel(SetupInformationContainer container) :
            base(container, NavigationStepID.Subscription)
        { 
        }
        private BPlusSetUpService bPulsSetUpService;

        public override SubViewID ViewID => SubViewID.SupplyBenefitView;

        public override SubViewID NextViewID => nextViewID;

        public override SubViewID BackViewID => SubViewID.Undefined;

        internal async override Task Initialize()
        {
            // Both values are reset on each entry, so a result from a previous visit is not
            // reused.
            isSucessed = false;
            ViewState = ViewStateType.Waiting;
            // Marks the container as being in the supply-benefit flow for later views that read
            // the flag.
            SetupInformationContainer.isInSupplyBenefitFlow = true;
   
            nextViewID = SubViewID.SetupCompleteView;

            AppLangID langID = SetupInformationContainer.SelectedLangID;
            string country = EnvironmentService.GetEnvironmentInfo().CountryCode;
            FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            var serviceInfo = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            bPulsSetUpService = bPulsSetUpService ?? new BPlusSetUpService(deviceInfo, SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo));
            SetupService = bPulsSetUpService;

            // Every callback branch ends by setting ViewState Next. Only the branch taken decides
            // whether the step is completed, failed or routed to linking.
            var listeningResult = await bPulsSetUpService.GetSupplyBenefitPageAsync((result) =>
            {
                switch (result)
                {
                    case BenefitSelectionResult.Buysupplies:
                        isSucessed = true;
                        // The shop URL is built from the same country code and language as the
                        // page itself.
                        string url = ((BPlusSetUpService)SetupService).GetOnlineShopURL(country, langID);
                            
                        BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Unknown;
                        // The shop URL is handed to Process.Start. The step is marked Completed,
                        // and the flow continues to SetupCompleteView.
                        Process.Start(url);
                        ChangeStepStatus(StepStatus.Completed);
                        break;
                    case BenefitSelectionResult.Autofulfill:
                        isSucessed = true;
                        SetupInformationContainer.ServiceInfoManager.IsZALDENOWebviewLoginSupported();
                        BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.ChargeService;
                        // Automatic fulfillment continues to the account link view instead of
                        // finishing setup.
                        nextViewID = SubViewID.BOCBOLLinkView;
                        break;
                    case BenefitSelectionResult.Undefined:
                    // An unrecognised choice marks the step Failed and still moves on to
                    // SetupCompleteView.
                    default:
                        ChangeStepStatus(StepStatus.Failed);
                        DebugLog.WriteLog($"Failed Listen BenefitPage: {result}", DebugLog.LogTypeCritical);
                        break;
                }
                ViewState = ViewStateType.Next;
                return;
            }, country, langID);

            // When no listener could be started, the view is skipped through SkipCommand.
            if (listeningResult.State != ServiceListenState.Success)
            {
                SkipCommand.Execute(null);
                return;
            }

            DebugLog.WriteLog($"WebView: {ViewID}  CreateUrlAndStartListeningResult: " +
                       $"{listeningResult.Url}", DebugLog.LogTypeTrace);


            if (firstTry || isNeedRetry)
            {
                isNeedRetry = false;
                await InitializeWebView();
                // If the callback already moved the view to Next during WebView initialization,
                // the page is not loaded.
                if (ViewState != ViewStateType.Next)
                {
                    try
                    {
                        BplusServiceSetupLogInformation.Instance.OnSetupStepStart(BplusServiceSetupLogInformation.LogSetupStep.SupplyService);
                        BplusServiceSetupLogInformation.Instance.BenefitTypeResult = BplusServiceSetupLogInformation.BenefitType.Multiple;
                        // Unlike the enrollment pages, only the account token is checked here; no
                        // link check runs, because no branch depends on one.
                        if (!isNeedRetry)
                        {
                            await bPulsSetUpService.CheckExistAccountToken();
                        }
                        DisplayTimeWathcer = BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime;
                        WebViewPage.Source = new Uri(listeningResult.Url);
                    }
                    catch (Exception e)
                    {
                        // A malformed or null URL makes new Uri throw, and the view moves to
                        // Error.
                        DebugLog.WriteLog("Failed Create Uri (SupplyBenefitPageUrl) : "+ e.Message, DebugLog.LogTypeCritical);
                        ViewState = ViewStateType.Error;
                    }

                }
            }

        }

        internal async override Task WriteLogWithExit()
        {
            BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(isSucessed);
            BplusServiceSetupLogInformation.Instance.BenefitPageResult = isSucessed ? BplusServiceSetupLogInformation.ResultType.Passed : BplusServiceSetupLogInformation.ResultType.NoEvent;
            // The setup log is closed only when setup ends here. After Autofulfill the next view
            // is BOCBOLLinkView, so the log stays open.
            if (nextViewID == SubViewID.SetupCompleteView)
            {
                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(SetupInformationContainer.SelectedDeviceInfo, SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);
            }
        }

    }
}
