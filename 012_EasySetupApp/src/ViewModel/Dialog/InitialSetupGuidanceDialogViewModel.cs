/*
 * Drives the dialog that shows a device's initial-setup guidance page in an embedded WebView2.
 * When the view loads, Initialize fetches the guidance URL for the device, creates the browser
 * engine and navigates. The engine-initialization and navigation-completed events, wired in the
 * constructor, then set ViewState to Show or FailedToLoad, and ViewState in turn switches the
 * title, message and Retry/Complete buttons. Next re-reads the device's setup state and then
 * warns, reports completion, or reports a connection failure to the dialog service's listener.
 * Closing the window asks for confirmation unless one of those listener paths has already been
 * taken.
 */
using EasySetup.App.Presentation;
using EasySetup.Core;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EasySetup.App.ViewModel.Dialog
{
    public class InitialSetupGuidanceDialogViewModel : ViewModelBase, IMessageDialogServiceListener
    {
        /// <summary>
        /// Waiting is the enum's default value, so a new instance starts in Waiting with the normal
        /// guidance title and message.
        /// </summary>
        public enum ViewStateType
        {
            Waiting,
            Show,
            FailedToLoad
        }

        public WebView2 SetupGuidanceWebView { get; set; } = new WebView2();
        /// <summary>
        /// Cached once fetched; it stays null when the request failed, which makes Retry run the
        /// full initialization again.
        /// </summary>
        string guidanceUrl;

        InitialSetupGuidanceDialogService dialogService;
        FoundDeviceInfo deviceInfo;

        string viewTitleName = Properties.Resources.INITIAL_SETUP_GUIDANCE_VIEW_TITLE;
        public string ViewTitle
        {
            get { return viewTitleName; }
            set
            {
                if (viewTitleName != value)
                {
                    viewTitleName = value;
                    this.RaisePropertyChanged(() => ViewTitle);
                }
            }
        }

        string viewMessage = Properties.Resources.INITIAL_SETUP_GUIDANCE_MESSAGE;
        public string ViewMessage
        {
            get { return viewMessage; }
            set
            {
                if (viewMessage != value)
                {
                    viewMessage = value;
                    this.RaisePropertyChanged(() => ViewMessage);
                }
            }
        }

        ViewStateType viewState;
        public ViewStateType ViewState
        {
            get { return viewState; }
            set
            {
                // Titles and buttons are only updated on an actual change, so assigning the
                // current state again has no effect.
                if(viewState != value)
                {
                    viewState = value;
                    this.RaisePropertyChanged(() => ViewState);
                    // FailedToLoad shows Retry in place of Complete; any other state shows
                    // Complete.
                    if(ViewState == ViewStateType.FailedToLoad)
                    {
                        this.UpdateViewTitles();
                        RetryButtonVisible = true;
                    } else
                    {
                        this.UpdateViewTitles();
                        RetryButtonVisible = false;
                    }
                }
            }
        }

        bool retryButtonVisible;
        public bool RetryButtonVisible
        {
            set
            {
                if (retryButtonVisible != value)
                {
                    retryButtonVisible = value;
                    // CompleteButtonVisible is derived from this field, so its change is announced
                    // here too.
                    this.RaisePropertyChanged(() => CompleteButtonVisible);
                    this.RaisePropertyChanged(() => RetryButtonVisible);
                }
            }
            get
            {
                return retryButtonVisible;
            }
        }

        public bool CompleteButtonVisible => !retryButtonVisible;

        /// <summary>
        /// When false, OnClosing lets the window close without asking; it is cleared just before
        /// the listener is told that setup finished or failed.
        /// </summary>
        bool IsRequredClosingCommand = true;

        private RelayCommand nextCommand;
        public RelayCommand NextCommand
        {
            get
            {
                return nextCommand ?? (nextCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
                    async () =>
                    {
                        // Shows a wait cursor while the device's setup state is re-read, then
                        // restores an arrow cursor before acting on the result.
                        DisableMouseState();
                        await deviceInfo.UpdateDeviceInitialSetupState();
                        EnableMouseState();
                        if (deviceInfo.DeviceSetupCompState == DeviceInitialSetupState.NotCompleted)
                        {
                            OpenNotCompleteSetupDialog();
                        }
                        else if (deviceInfo.DeviceSetupCompState == DeviceInitialSetupState.Completed)
                        {
                            SetupCompleted();
                        }
                        else
                        {
                            // Any state other than NotCompleted or Completed is handled as a lost
                            // connection.
                            SetupAbortedWithConnectionError();
                        }
                    }
                ));
            }
        }

        private RelayCommand<CancelEventArgs> closingCommand;
        public RelayCommand<CancelEventArgs> ClosingCommand
        {
            get
            {
                return closingCommand ?? (closingCommand = new RelayCommand<CancelEventArgs>(OnClosing));
            }
        }

        private void OnClosing(CancelEventArgs e)
        {
            // Skipped after SetupCompleted or SetupAbortedWithConnectionError, so a close
            // triggered by the listener is not questioned.
            if(!IsRequredClosingCommand)
            {
                return;
            }
            bool shouldSetupCancel = false;
            MessageDialogService service = new MessageDialogService();
            string title = Properties.Resources.INITIAL_SETUP_CANCEL_TITLE;
            string message = Properties.Resources.INITIAL_SETUP_CANCEL_MESSAGE;
            MessageDialogButton yesButton = new MessageDialogButton()
            {
                Title = Properties.Resources.YES_FUNCTION,
                PressedAction = () =>
                {
                    // Runs through MessageDialogButtonSelected below, because this view model is
                    // passed to Show as the listener.
                    shouldSetupCancel = true;
                }
            };
            MessageDialogButton noButton = new MessageDialogButton()
            {
                Title = Properties.Resources.NO_FUNCTION
            };
            var buttons = new System.Collections.Generic.List<MessageDialogButton>() { yesButton, noButton };

            // The flag is read as soon as Show returns, so Yes only takes effect if its action has
            // already run by then, as with a modal dialog.
            service.Show(this, MessageDialogType.Information, title, message, buttons);

            if(shouldSetupCancel)
            {
                // Yes records Close as the guidance result and leaves e.Cancel unset, so the
                // window closes.
                HWSetupLogInformation.Instance.InitialSetupGuidanceResult = HWSetupLogInformation.ResultType.Close;
                return;
            }

            // No, or dismissing the prompt without a choice, keeps the guidance window open.
            e.Cancel = true;
        }

        private RelayCommand retryCommand;
        public RelayCommand RetryCommand
        {
            get
            {
                return retryCommand ?? (retryCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
                    async () =>
                    {
                        // Setting Waiting first hides Retry, restores the normal texts and clears
                        // a stale FailedToLoad, which Initialize checks.
                        ViewState = ViewStateType.Waiting;
                        // No URL, no engine or no source means an earlier step failed, so the whole
                        // initialisation runs again. Otherwise the page is only reloaded, and
                        // NavigationCompleted then sets the state.
                        if (guidanceUrl == null || SetupGuidanceWebView.CoreWebView2 == null || SetupGuidanceWebView.Source == null)
                        {
                            await Initialize();
                        }
                        else
                        {
                            SetupGuidanceWebView.Reload();
                        }
                    }
                ));
            }
        }

        private RelayCommand viewLoadedCommand;
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(
                    async () =>
                    {
                        // The view's load event starts the first initialization; Retry can start
                        // it again.
                        await Initialize();
                    }
                ));
            }
        }

        public InitialSetupGuidanceDialogViewModel(InitialSetupGuidanceDialogService dialogService, FoundDeviceInfo deviceInfo)
        {
            this.dialogService = dialogService;
            this.deviceInfo = deviceInfo;
            // Both handlers are attached before any initialization, so the engine start result and
            // every navigation, including reloads, reach the view state.
            this.SetupGuidanceWebView.CoreWebView2InitializationCompleted += InitializeCoreWebView2;
            this.SetupGuidanceWebView.NavigationCompleted += ShowWebView;
        }

        private async System.Threading.Tasks.Task Initialize()
        {
            // The URL is requested only while none is cached. A failed request returns null and
            // has already set FailedToLoad, yet the engine is still initialized below.
            guidanceUrl = guidanceUrl ?? await CreateGuidanceUrl();
            try
            {
                await InitializeWebView();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLog($"Failed initialization for WebView2 {ex}", DebugLog.LogTypeCritical);
                ViewState = ViewStateType.FailedToLoad;
            }
            // Navigation is attempted only if neither the URL request nor the engine setup has set
            // FailedToLoad.
            if (ViewState != ViewStateType.FailedToLoad)
            {
                try
                {
                    (App.Current as App).OnAPPExiting -= OnAppClosing;
                    (App.Current as App).OnAPPExiting += OnAppClosing;
                    // Assigning Source starts the navigation, and its result arrives through
                    // ShowWebView. A malformed URL makes the Uri constructor throw, which is
                    // caught as FailedToLoad.
                    this.SetupGuidanceWebView.Source = new Uri(guidanceUrl);
                }
                catch (Exception)
                {
                    ViewState = ViewStateType.FailedToLoad;
                }
            }
        }

        private void OnAppClosing(object sender, EventArgs e)
        {
            // Only acts when the engine exists: it stops any loading, disposes the control, drops
            // the reference and then blocks the calling thread for one second.
            if (this.SetupGuidanceWebView.CoreWebView2 != null)
            {
                this.SetupGuidanceWebView.CoreWebView2.Stop();
                this.SetupGuidanceWebView.Dispose();
                this.SetupGuidanceWebView = null;
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        private async System.Threading.Tasks.Task<string> CreateGuidanceUrl()
        {
            var service = new DeviceSetupGuidanceRequestService();
            var result = await service.GetGuidanceUrl(deviceInfo);

            var error = result.Error;
            var url = result.SetupGuidanceUrl;

            // Success needs both no error and a non-empty URL; an empty URL with Error None still
            // counts as a failure.
            if (error == DeviceSetupGuidanceRequestError.None &&
                !string.IsNullOrEmpty(url))
            {
                return url;
            }
            else
            {
                ViewState = ViewStateType.FailedToLoad;
                return null;
            }
        }

        private async System.Threading.Tasks.Task InitializeWebView()
        {
            // Skipped when the engine already exists, so Retry after a navigation failure reuses
            // it.
            if (this.SetupGuidanceWebView.CoreWebView2 == null)
            {
                // A null browser folder makes WebView2 use the installed runtime, and user data is
                // kept under the application's local root directory.
                var environment = await CoreWebView2Environment.CreateAsync(null, DirectoryManager.LocalRootDirectoryPath);
                await SetupGuidanceWebView.EnsureCoreWebView2Async(environment);
            }

        }

        private void InitializeCoreWebView2(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Turns off developer tools, context menus, script dialogs, the status bar, zoom,
                // browser shortcuts, host objects, autofill and password saving, so the page is
                // shown as plain content.
                this.SetupGuidanceWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                // With the built-in error page off, a failed navigation is shown only through the
                // FailedToLoad state set in ShowWebView.
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.AreHostObjectsAllowed = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                this.SetupGuidanceWebView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            }
            else
            {
                DebugLog.WriteLog($"Failed initialization for WebView2 {e.InitializationException}", DebugLog.LogTypeCritical);
                // Engine start failures reported by this event set FailedToLoad, in addition to
                // exceptions caught in Initialize.
                ViewState = ViewStateType.FailedToLoad;
            }

        }

        private void ShowWebView(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Also fires after Reload from Retry, so every navigation attempt ends in Show or
            // FailedToLoad.
            if (e.IsSuccess)
            {
                ViewState = ViewStateType.Show;
            }
            else
            {
                DebugLog.WriteLog($"Failed Access Uri (InitialSetupGuidanceURL): {e.WebErrorStatus} / HttpStatusCode: {e.HttpStatusCode}", DebugLog.LogTypeCritical);
                ViewState = ViewStateType.FailedToLoad;
            }
        }

        private void DisableMouseState()
        {
            var dispatcher = Application.Current.Dispatcher;
            // The override cursor is set on the dispatcher's thread; from any other thread the
            // assignment is marshalled there synchronously with Invoke.
            if (dispatcher.CheckAccess())
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Wait;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        private void EnableMouseState()
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                // Sets an explicit Arrow override rather than clearing it, using the same two
                // thread paths as DisableMouseState.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Arrow;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        /// <summary>
        /// Its OK button has no PressedAction, so choosing it only dismisses the warning, and the
        /// guidance dialog stays open for another Next.
        /// </summary>
        void OpenNotCompleteSetupDialog()
        {
            MessageDialogService service = new MessageDialogService();
            string title = Properties.Resources.INITIAL_SETUP_NOT_COMPLETED_TITLE;
            string message = Properties.Resources.INITIAL_SETUP_NOT_COMPLETED_MESSAGE;
            MessageDialogButton okButton = new MessageDialogButton()
            {
                Title = Properties.Resources.OK_FUNCTION
            };
            var buttons = new System.Collections.Generic.List<MessageDialogButton>() { okButton };

            service.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        /// <summary>
        /// Same single-OK warning, shown before the listener learns of the connection failure.
        /// </summary>
        void OpenConnectionErrorDialog()
        {
            MessageDialogService service = new MessageDialogService();
            string title = Properties.Resources.INITIAL_SETUP_CONNECTION_FAILED_TITLE;
            string message = Properties.Resources.INITIAL_SETUP_CONNECTION_FAILED_MESSAGE;
            MessageDialogButton okButton = new MessageDialogButton()
            {
                Title = Properties.Resources.OK_FUNCTION
            };
            var buttons = new System.Collections.Generic.List<MessageDialogButton>() { okButton };

            service.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        void SetupCompleted()
        {
            // Cleared before the listener is told, so a close it triggers does not meet the cancel
            // prompt.
            IsRequredClosingCommand = false;
            var listener = this.dialogService.GetListener();
            listener.InitialSetupCompleted(this.dialogService);
        }

        void SetupAbortedWithConnectionError()
        {
            IsRequredClosingCommand = false;
            var listener = this.dialogService.GetListener();
            // The warning is shown first; the listener is notified only after Show returns.
            OpenConnectionErrorDialog();
            listener.DeviceConnectionFailed(this.dialogService);
        }

        void UpdateViewTitles()
        {
            // The texts depend only on whether loading failed; Waiting and Show share the normal
            // guidance texts.
            if (ViewState == ViewStateType.FailedToLoad)
            {
                ViewTitle = Properties.Resources.FAILED_TO_CONNECT_SERVER_VIEW_TITLE;
                ViewMessage = Properties.Resources.CHECK_CONNECTION_GUIDANCE_MESSAGE;

            }
            else
            {
                ViewTitle = Properties.Resources.INITIAL_SETUP_GUIDANCE_VIEW_TITLE;
                ViewMessage = Properties.Resources.INITIAL_SETUP_GUIDANCE_MESSAGE;
            }
        }

        public void MessageDialogButtonSelected(MessageDialogService dialogService, MessageDialogButton button)
        {
            // Dismisses the message dialog first, then runs the button's action if it has one; the
            // No and OK buttons have none.
            dialogService.Dismiss();
            button.PressedAction?.Invoke();
        }
    }
}
