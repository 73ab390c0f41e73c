/*
 * Drives the ZALDENO login web page during a setup step. Initialize looks up the service
 * capability for the selected product's devices and asks a BPlusSetUpService for an existing login
 * token. It then either moves on at once or starts listening for the login result and loads the
 * listening URL into the WebView2. The listening callback stores the new token on the shared
 * SetupInformationContainer, sets the step status and the retry and skip flags, and then sets
 * ViewState to Next. isSubViewModel switches between running as its own step and running as a page
 * inside another flow.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.Log;
using EasySetup.Core.SSS;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class ZALDENOLoginWebViewBaseModel : WebViewLayoutViewModelBase
    {
        private ZaldenoSetupService? zaldenoSetupService;
        public override SubViewID ViewID => SubViewID.PreZALDENOLginView;
        public override SubViewID BackViewID => SubViewID.Undefined;
        public override WebView2 WebViewPage { get; set; } = new WebView2();

        private bool isSubViewModel;

        internal SubViewID nextViewID;

        public ZALDENOLoginWebViewBaseModel(SetupInformationContainer container, NavigationStepID stepID = NavigationStepID.RendatixOnline, bool isSubViewModel = false) : base(container, stepID)
        {
            this.isSubViewModel = isSubViewModel;
        }

        internal override async Task Initialize()
        {
            ServiceCapability? serviceInfo = null;
            this.ViewState = ViewStateType.Waiting;

            AppLangID langID = this.SetupInformationContainer.SelectedLangID;
            string country = EnvironmentService.GetEnvironmentInfo().CountryCode;


            serviceInfo = this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(this.SetupInformationContainer.SelectedProduct?.Product?.DeviceList);
            // Without a capability or a login URL the view moves straight to Next and logs the
            // error; nothing else is set up.
            if (serviceInfo == null || string.IsNullOrEmpty(serviceInfo.LoginUrl))
            {
                this.ViewState = ViewStateType.Next;
                DebugLog.WriteLog(string.Format("No Service Error) : {0}", ViewID), DebugLog.LogTypeCritical);
                return;
            }

            // No device is passed, and both token lookups use the device-less call.
            zaldenoSetupService = new BPlusSetUpService(null, serviceInfo);

            string? token = await zaldenoSetupService.GetLoginTokenWithoutDevice(true);

            if (!string.IsNullOrEmpty(token))
            {
                // A sub-view that already has a token jumps straight to BOCBOLLinkView without
                // opening the page. In standalone mode Next is set but setup continues, so
                // listening still starts and the ViewState check before loading keeps the page
                // from loading.
                if (isSubViewModel && !string.IsNullOrEmpty(token))
                {
                    this.nextViewID = SubViewID.BOCBOLLinkView;
                    this.ViewState = ViewStateType.Next;
                    return;
                }
                else
                {
                    this.ViewState = ViewStateType.Next;
                }
            }

            this.SetupService = this.zaldenoSetupService;
            ListeningResult listeningResult = SetupService.GetPreZaldenoLoginPageUrl(async (result) =>
            {
                switch (result)
                {
                    case LoginResult.Login:
                        {
                            // The view state is saved and restored around the token fetch, so the
                            // waiting state lasts only while the token is fetched.
                            ViewStateType originalViewsSatus = this.viewState;
                            this.ViewState = ViewStateType.Waiting;
                            IsWaitingCallBack = true;

                            // A null or empty token stored here is what ZALDENOLoginWebViewModel later
                            // logs as a login that did not finish.
                            this.SetupInformationContainer.zaldeNoToken = await zaldenoSetupService.GetLoginTokenWithoutDevice(false);

                            IsWaitingCallBack = false;
                            this.ViewState = originalViewsSatus;
                            this.isNeedRetry = false;
                            
                            this.nextViewID = SubViewID.BOCBOLLinkView;
                            // Only in standalone mode is the step marked Completed; a sub-view
                            // only changes its next view.
                            if (!this.isSubViewModel)
                            {
                                ChangeStepStatus(StepStatus.Completed);
                            }
                        }
                        break;
                    // default shares this branch, so any unlisted result counts as a failure
                    // needing retry; Cancel still takes its own branch, which also sets
                    // isSkipedWithError.
                    case LoginResult.Failed:
                    default:
                        {
                            ChangeStepStatus(StepStatus.Failed);
                            isNeedRetry = true;
                        }
                        break;
                    case LoginResult.Cancel:
                        {
                            ChangeStepStatus(StepStatus.Failed);
                            isNeedRetry = true;
                            isSkipedWithError = true;
                        }
                        break;
                }
                // Every result, failure included, ends with the view moving to Next.
                ViewState = ViewStateType.Next;

            }, country, langID);


            // If listening could not start, the step is skipped through SkipCommand instead of
            // showing the page.
            if (listeningResult.State != ServiceListenState.Success)
            {
                SkipCommand.Execute(null);
                return;
            }

            DebugLog.WriteLog(string.Format("WebView: {0}  CreateUrlAndStartListeningResult: {1}", ViewID, listeningResult.Url), DebugLog.LogTypeTrace);

            // The WebView is built and loaded only on the first try or after a failed or cancelled
            // login.
            if (firstTry || isNeedRetry)
            {
                isNeedRetry = false;

                // create WebViewPage(WebView) and set Event handlers.
                await InitializeWebView();

                if (this.ViewState != ViewStateType.Next)
                {
                    try
                    {
                        if (this.isSubViewModel)
                        {
                            // In sub-view mode the display-time watcher is taken from the shared
                            // log information before the page loads.
                            DisplayTimeWathcer = BplusServiceSetupLogInformation.Instance.ZaldenoLoginPageDisplayTime;
                        }
                        this.WebViewPage.Source = new Uri(listeningResult.Url);
                    }
                    catch (Exception ex)
                    {
                        // A URL that cannot be parsed into a Uri sets the view to Error instead of
                        // loading.
                        DebugLog.WriteLog("Failed Create Uri (PreZALDENOLoginPageUrl) : " + ex.Message, DebugLog.LogTypeCritical);
                        this.ViewState = ViewStateType.Error;
                    }
                }

            }
        }
    }
}
