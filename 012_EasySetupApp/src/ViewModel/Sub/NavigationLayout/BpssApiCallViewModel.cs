/*
 * Shows the page that calls the BPSS API and records its outcome for the result view that follows.
 * Initialize first checks ShouldSkipBPSS, which is set by the B+ enroll page for an
 * already-enrolled account. It then registers a callback with BPlusSetUpService and loads the
 * returned URL on a first try or a retry. The callback stores the API result in the container,
 * sets the step status and moves to the next view. The step ID given to the constructor decides
 * which result view follows.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class BpssApiCallViewModel : WebViewLayoutViewModelBase
    {
        SubViewID nextViewID = SubViewID.BpssApiResultView;
        /// <summary>
        /// NavigationStepID.ServiceOffer selects BpssApiResultViewForServiceOffer; any other step
        /// ID selects BpssApiResultView.
        /// </summary>
        public BpssApiCallViewModel(SetupInformationContainer container, NavigationStepID stepID) : base(container, stepID)
        {
            if(stepID == NavigationStepID.ServiceOffer)
            {
                nextViewID = SubViewID.BpssApiResultViewForServiceOffer;
            } else
            {
                nextViewID = SubViewID.BpssApiResultView;
            }
        }

        private BPlusSetUpService bPulsSetUpService;

        public override SubViewID ViewID => SubViewID.BpssApiCallView;

        public override SubViewID NextViewID => nextViewID;

        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// The title is looked up from the selected device's service capability on each read. The
        /// setter discards any assignment.
        /// </summary>
        public override string ViewTitleName {
            get 
            {
                FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
                return SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo).BenefitPageViewTitle ;
            }
            protected set { }
        }
        internal async override Task Initialize()
        {
            // Skipping keeps the preset nextViewID, so the flow goes straight to the matching
            // result view.
            if(SetupInformationContainer.ShouldSkipBPSS)
            {
                ViewState = ViewStateType.Next;
                return;
            }

            AppLangID langID = SetupInformationContainer.SelectedLangID;
            ViewState = ViewStateType.Waiting;
            string country = EnvironmentService.GetEnvironmentInfo().CountryCode;
            FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            var serviceInfo = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            bPulsSetUpService = bPulsSetUpService ?? new BPlusSetUpService(deviceInfo, serviceInfo);
            SetupService = bPulsSetUpService;


            var listeningResult = await ((BPlusSetUpService)SetupService).GetCallBplusApiPageAsync((result) => {
                // The container keeps the raw result for the result view that follows. Only
                // BpssApiResult.Success marks the step Completed; any other value marks it Failed.
                SetupInformationContainer.BpssApiResult = result;
                bool success = result == BpssApiResult.Success;
                ChangeStepStatus(success ? StepStatus.Completed : StepStatus.Failed);
                // Passed is recorded for any result that reaches the callback. NoEvent is used
                // only when listening could not start.
                BplusServiceSetupLogInformation.Instance.BPSSAPIResult = BplusServiceSetupLogInformation.ResultType.Passed;
                ViewState = ViewStateType.Next;
                return;
            }, country, langID);

            if (listeningResult.State != ServiceListenState.Success)
            {
                BplusServiceSetupLogInformation.Instance.BPSSAPIResult = BplusServiceSetupLogInformation.ResultType.NoEvent;
                // When no listener could be started, the view is skipped through SkipCommand
                // instead of showing an empty page.
                SkipCommand.Execute(null);
                return;
            }

            DebugLog.WriteLog($"WebView: {ViewID}  CreateUrlAndStartListeningResult: " +
                       $"{listeningResult.Url}", DebugLog.LogTypeTrace);
           

            if (firstTry || isNeedRetry)
            {
                isNeedRetry = false;
                await InitializeWebView();
                // If the callback already set Next while the WebView was initializing, the page is
                // not loaded.
                if (ViewState != ViewStateType.Next)
                {
                    try
                    {
                        WebViewPage.Source = new Uri(listeningResult.Url);
                        DisplayTimeWathcer = BplusServiceSetupLogInformation.Instance.BPSSAPIDisplayTime;
                    }
                    catch (Exception e)
                    {
                        // A malformed or null URL makes new Uri throw, and the view moves to
                        // Error.
                        DebugLog.WriteLog("Failed Create Uri (BpssApiCalllPageUrl) : "+ e.Message, DebugLog.LogTypeCritical);
                        ViewState = ViewStateType.Error;
                    }

                }
            }

        }


    }
}
