/*
 * Shows a web-hosted benefit page in an embedded WebView2 control during device setup and decides
 * which setup view comes next. When the view loads, Initialize builds a ZaldenoSetupService for
 * the selected device and gets the page URL from it. On the first try it also creates the WebView2
 * core and navigates to that URL, and the navigation handler then sets ViewState to Show, or to
 * ShouldSkip on any failure, which jumps straight to setup completion. The two user commands stop
 * the display timer, write result logs through WriteLogWithExit, store nextViewID and raise
 * TransitionWithoutUserOperationEvent. The firstTry flag is cleared only by a successful
 * navigation, and it separates the first load from later loads that reuse the page already shown.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EasySetup.Core;
using EasySetup.Core.Log;
using EasySetup.Core.ZALDENO;
using GalaSoft.MvvmLight.Command;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.SSS;
using Microsoft.Win32;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout {
    internal class BenefitViewModel : NavigationLayoutViewModelBase {
        public override SubViewID ViewID => SubViewID.BenefitView;
        /// <summary>
        /// The target is read from a mutable field, so it is whatever the command or skip path
        /// stored just before raising the transition event.
        /// </summary>
        public override SubViewID NextViewID => nextViewID;

        /// <summary>
        /// The constructor attaches its handlers only to the control created here, so a control
        /// assigned later through the setter does not get them.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2 benefitPageWebView = new();
        public Microsoft.Web.WebView2.Wpf.WebView2 BenefitPageWebView 
        {
            get => benefitPageWebView; 
            set => benefitPageWebView = value; 
        }

        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// No back target is given and all five transition buttons are built with type Undefined,
        /// so the page is left only through the commands or the skip path.
        /// </summary>
        public override EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj RTrans1Button { get; } = new(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj RTrans2Button { get; } = new(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj RTrans3Button { get; } = new(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj LTrans1Button { get; } = new(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj LTrans2Button { get; } = new(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// Waiting lasts until navigation finishes, Show follows a successful navigation, and
        /// ShouldSkip follows a failure in WebView2 setup, URI creation or navigation.
        /// </summary>
        public enum ViewStateType {
            Waiting,
            Show,
            ShouldSkip
        }

        private ZaldenoSetupService zaldenoSetupService;
        private ViewStateType viewState = ViewStateType.Waiting;
        /// <summary>
        /// Stays true until ShowWebView sees a successful navigation. It chooses between Display
        /// and Retry in the log, and decides whether Initialize creates the WebView and navigates
        /// again.
        /// </summary>
        private bool firstTry = true;
        private SubViewID nextViewID = SubViewID.SetupCompleteView;

        public ViewStateType ViewState {
            get => viewState;
            set {
                if (viewState != value) {
                    viewState = value;
                    if (viewState == ViewStateType.ShouldSkip) {
                        // Entering ShouldSkip ends the page on its own. It stops the loading
                        // timer, logs a Passed result in the background, and raises the
                        // transition to setup completion, all without a property change
                        // notification. A later assignment of ShouldSkip does nothing, because the
                        // guard only reacts to a change.
                        ServiceSetupLogInformation.Instance.BenefitPageLoadingTime.StopTimeMeasure();
                        nextViewID = SubViewID.SetupCompleteView;
                        Task.Run(() => WriteLogWithExit(ServiceSetupLogInformation.ResultType.Passed));
                        TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(DispObj.TransitionButtonDispObj.TransitionButtonType.Next));
                    } else {
                        // Only changes to Waiting or Show notify the view, so only those states
                        // reach bindings.
                        RaisePropertyChanged(() => ViewState);
                    }
                }
            }
        }

        public override string ViewTitleName
        {
            get {
                // The title is looked up on every read from the capability of the currently
                // selected device, and assignments are ignored.
                var d = this.SetupInformationContainer.SelectedDeviceInfo;
                return this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(d).BenefitPageViewTitle;
            }
            protected set { }
        }

        public override bool IsWindowCloseEnabled {
            get => false;
            protected set { }
        }

        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        private RelayCommand viewLoadedCommand;
        public RelayCommand ViewLoadedCommand {
            get {
                // The command is created on first access and then cached. RelayCommand takes an
                // Action, so this async lambda runs as async void and the command returns at the
                // first await.
                return viewLoadedCommand ??= new RelayCommand(async () => {
                    // A reload after a successful navigation is logged as Retry instead of
                    // Display.
                    if(firstTry) {
                        ServiceSetupLogInformation.Instance.BenefitPageDisplay = ServiceSetupLogInformation.DisplayType.Display;
                    }
                    else {
                        ServiceSetupLogInformation.Instance.BenefitPageDisplay = ServiceSetupLogInformation.DisplayType.Retry;
                    }
                    await Initialize();
                });
            }
        }

        private RelayCommand maybeLaterCommand;
        public RelayCommand MaybeLaterCommand {
            get {
                return maybeLaterCommand ??= new RelayCommand(async () => {
                    // Logging is awaited before nextViewID is set and the event is raised, so the
                    // Passed service log and the completion log are written before the transition.
                    ServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StopTimeMeasure();
                    await WriteLogWithExit(ServiceSetupLogInformation.ResultType.Passed);
                    nextViewID = SubViewID.SetupCompleteView;
                    TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(DispObj.TransitionButtonDispObj.TransitionButtonType.Next));
                });
            }
        }

        private RelayCommand tryItNowCommand;
        public RelayCommand TryItNowCommand {
            get {
                return tryItNowCommand ??= new RelayCommand(async () => {
                    ServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StopTimeMeasure();
                    // With DoSetup the log path records the service choice but does not complete
                    // the setup log, because setup continues in the login views.
                    await WriteLogWithExit(ServiceSetupLogInformation.ResultType.DoSetup);
                    // Account token lookup needs zaldenoSetupService, which Initialize creates. This
                    // command therefore depends on the view having loaded first.
                    var exist = await zaldenoSetupService.CheckExistAccountToken(true);
                    // With a stored account token, login is marked completed and skipped, and the
                    // flow goes to the link view. Otherwise it goes to the WebView-based login
                    // view or the classic one, depending on what the service info manager reports.
                    if (exist) {
                        BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(true);
                        ServiceSetupLogInformation.Instance.ZaldenoLoginSkipped();
                        nextViewID = SubViewID.BOCBOLLinkView;
                    } else {
                        bool supportWebview2 = SetupInformationContainer.ServiceInfoManager.IsZALDENOWebviewLoginSupported();
                        nextViewID = supportWebview2 ? SubViewID.ZALDENOLoginWebView : SubViewID.ZALDENOLoginView;
                    }
                    TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(DispObj.TransitionButtonDispObj.TransitionButtonType.Next));
                });
            }
        }

        public BenefitViewModel(SetupInformationContainer container) : base(container,NavigationStepID.Subscription) {
            // The handlers are attached before any Initialize runs, so they receive the events
            // caused by EnsureCoreWebView2Async and by setting Source.
            BenefitPageWebView.CoreWebView2InitializationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(InitializeCoreWebView2);
            BenefitPageWebView.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(ShowWebView);
        }

        /// <summary>
        /// Every call creates a new ZaldenoSetupService, restarts the loading timer and marks the
        /// setup step start, even on later loads that do not navigate.
        /// </summary>
        private async Task Initialize() {
            var languageId = SetupInformationContainer.SelectedLangID;
            var countryCode = EasySetup.Core.EnvironmentService.GetEnvironmentInfo().CountryCode;
            var device = this.SetupInformationContainer.SelectedDeviceInfo;
            var capabirity =this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(device);
            zaldenoSetupService = new ZaldenoSetupService(device,capabirity);
            var url = zaldenoSetupService.GetBenefitPageURL(countryCode,languageId);
            
            ServiceSetupLogInformation.Instance.BenefitPageLoadingTime.StartTimeMeasure();
            BplusServiceSetupLogInformation.Instance.OnSetupStepStart(BplusServiceSetupLogInformation.LogSetupStep.Bplus);

            if (firstTry) {
                await InitializeWebView();
                // InitializeWebView, or the initialization handler, may already have set
                // ShouldSkip and raised the transition, so navigation is skipped in that case.
                if (ViewState is not ViewStateType.ShouldSkip) {
                    try {
                        ((App)App.Current).OnAPPExiting -= OnAppClosing;
                        ((App)App.Current).OnAPPExiting += OnAppClosing;
                        // A malformed URL makes the Uri constructor throw, which is caught below.
                        // Setting Source starts navigation, and ShowWebView handles the result.
                        BenefitPageWebView.Source = new Uri(url);
                    } catch (Exception e) {
                        await ServiceSetupLogInformation.Instance.WriteErrorLog("ES0401-00000001", this.SetupInformationContainer.SelectedDeviceInfo);
                        DebugLog.WriteLog($"Failed Create Uri (BenefitPageURL) : {e.Message}", DebugLog.LogTypeCritical);
                        ViewState = ViewStateType.ShouldSkip;
                    }
                }
            } else {
                // The page is already displayed, so the loading time is recorded as 0 and only the
                // display timers restart.
                ServiceSetupLogInformation.Instance.BenefitPageLoadingTime.Time = 0;
                ServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StartTimeMeasure();
                BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StartTimeMeasure();
            }
        }

        private void OnAppClosing(object sender, EventArgs e) {
            // Runs only once the core exists. After the one-second wait the property holds null.
            if (BenefitPageWebView.CoreWebView2 != null) {
                BenefitPageWebView.CoreWebView2.Stop();
                BenefitPageWebView.Dispose();
                BenefitPageWebView = null;
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        private async Task InitializeWebView() {
            if (BenefitPageWebView.CoreWebView2 == null) {
                try {
                    // A null first argument uses the installed WebView2 runtime, and the second
                    // argument puts the user data folder under the local root directory.
                    var webView2Env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, DirectoryManager.LocalRootDirectoryPath);
                    await BenefitPageWebView.EnsureCoreWebView2Async(webView2Env);
                } catch (Exception e) {
                    DebugLog.WriteLog($"Failed initialization for WebView2 {e}", DebugLog.LogTypeCritical);
                    ViewState = ViewStateType.ShouldSkip;
                }
            }
        }

        private void InitializeCoreWebView2(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e) {
            // On success, new-window requests are routed to NewWindowRequested, and developer
            // tools, menus, script dialogs, zoom, accelerator keys, host objects, autofill and
            // password saving are turned off. On failure an error log is written in the background
            // and the page is skipped.
            if (e.IsSuccess) {
                BenefitPageWebView.CoreWebView2.NewWindowRequested += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs>(NewWindowRequested);
                BenefitPageWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.AreHostObjectsAllowed = false;
                BenefitPageWebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                BenefitPageWebView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            } else {
                Task.Run(() => ServiceSetupLogInformation.Instance.WriteErrorLog("ES0401-00000000", this.SetupInformationContainer.SelectedDeviceInfo));
                DebugLog.WriteLog($"Failed initialization for WebView2 {e.InitializationException}", DebugLog.LogTypeCritical);
                ViewState = ViewStateType.ShouldSkip;
            }
        }

        private void NewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e) {
            // The link is recorded as opened even when the URI is then rejected.
            ServiceSetupLogInformation.Instance.OpenLearnMoreLink = ServiceSetupLogInformation.EventPattern.Occurred;
            // Marking the request handled keeps WebView2 from opening its own window. Only
            // absolute http or https URIs are handed to Process.Start.
            e.Handled = true;
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var requestedUri)
                && (requestedUri.Scheme == Uri.UriSchemeHttp || requestedUri.Scheme == Uri.UriSchemeHttps)) {
                Process.Start(requestedUri.AbsoluteUri);
            }
        }

        private void ShowWebView(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e) {
            // On success the loading timer stops and the display timers start. On failure
            // ShouldSkip stops the loading timer and logs a Passed result.
            if (e.IsSuccess) {
                firstTry = false;
                ServiceSetupLogInformation.Instance.BenefitPageLoadingTime.StopTimeMeasure();
                ViewState = ViewStateType.Show;
                ServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StartTimeMeasure();
                BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StartTimeMeasure();
            } else {
                Task.Run(() => ServiceSetupLogInformation.Instance.WriteErrorLog("ES0401-00000002", this.SetupInformationContainer.SelectedDeviceInfo));
                DebugLog.WriteLog($"Failed Access Uri (BenefitPageURL) : {e.WebErrorStatus} / HttpStatusCode : {e.HttpStatusCode}", DebugLog.LogTypeCritical);
                ViewState = ViewStateType.ShouldSkip;
            }
        }
        private async Task WriteLogWithExit(ServiceSetupLogInformation.ResultType type) {
            // A page left without any link click turns NoOpportunity into NotOccurred, while
            // Occurred is kept as it is.
            if (ServiceSetupLogInformation.Instance.OpenLearnMoreLink == ServiceSetupLogInformation.EventPattern.NoOpportunity) {
                ServiceSetupLogInformation.Instance.OpenLearnMoreLink = ServiceSetupLogInformation.EventPattern.NotOccurred;
            } else {
                // NOP
            }
            ServiceSetupLogInformation.Instance.BenefitPageResult = type;

            // The service log is written here only for Passed (finished or skipped). For DoSetup it is
            // not written on this path.
            if (ServiceSetupLogInformation.ResultType.Passed.Equals(type)) {
                await ServiceSetupLogInformation.Instance.WriteServiceLog(this.SetupInformationContainer.SelectedDeviceInfo);
            } else {
                // NOP
            }

            await WriteBplusLogWithExit(type);
        }

        private async Task WriteBplusLogWithExit(ServiceSetupLogInformation.ResultType type) {
            // The Bplus display timer is stopped for every result, including DoSetup.
            BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime.StopTimeMeasure();

            // DoSetup records the Bplus service and a Passed benefit result without completing the
            // log. Any other result completes the Bplus setup log.
            if (ServiceSetupLogInformation.ResultType.DoSetup.Equals(type)) {
                BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                BplusServiceSetupLogInformation.Instance.BenefitPageResult = BplusServiceSetupLogInformation.ResultType.Passed;
            } else {
                // The product name falls back to an empty string when the container or the
                // selected product is null.
                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(this.SetupInformationContainer.SelectedDeviceInfo, this.SetupInformationContainer?.SelectedProduct?.Product.Name??string.Empty);
            }
        }
    }
}
