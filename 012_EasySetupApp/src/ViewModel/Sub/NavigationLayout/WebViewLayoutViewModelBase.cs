/*
 * Base view model for navigation steps that show a WebView2 page, driving each step through the
 * Waiting, Show, Next and Error states. The constructor wires up WebView2 events and
 * network-change events. InitializeWebView creates the browser core and hooks the app's exit
 * event. Subclasses override Initialize, which runs when the view loads on the first try or after
 * a retry, and WriteLogWithExit, which runs in the background when the state becomes Next. Setting
 * ViewState does the side work: Next stops listening and timing and raises the transition event,
 * while Error flags a retry and marks the step failed. The setup service is static and shared by
 * every instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.Log;
using GalaSoft.MvvmLight.Command;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class WebViewLayoutViewModelBase : NavigationLayoutViewModelBase
    {
        #region フィールド

        /// <summary>
        /// This is the backing field for ViewState. Code that assigns the field directly skips the
        /// setter's transition, logging and change notification.
        /// </summary>
        internal ViewStateType viewState;

        internal bool shouldShowBackButton;

        /// <summary>
        /// Because this is static, one service is shared by all steps. Replacing it through
        /// SetupService cancels listening on the old one first.
        /// </summary>
        internal static ZaldenoSetupService setupService;

        /// <summary>
        /// Set on Error and on retry. Together with firstTry, it decides whether ViewLoadedCommand
        /// runs Initialize again.
        /// </summary>
        internal bool isNeedRetry;

        internal bool isSucessed;

        /// <summary>
        /// Set only by SkipCommand, just before it moves the state to Next.
        /// </summary>
        internal bool isSkipedWithError;

        private RelayCommand retryLaterCommand;

        private RelayCommand skipCommand;

        private RelayCommand goBackCommand;

        private RelayCommand viewLoadedCommand;

        /// <summary>
        /// True while a failed navigation waits its two seconds. A successful navigation in that
        /// window clears it, so the delayed Error is not applied.
        /// </summary>
        private bool isWaittingResult;

        #endregion

        #region 表示用プロパティ

        /// <summary>
        /// コマンドエリアを表示するかどうか
        /// </summary>
        public virtual bool IsShowButtonArea => false;

        /// <summary>
        /// タイトルエリアを表示するかどうか
        /// </summary>
        public virtual bool IsShowTitleArea => false;

        /// <summary>
        /// Started on the first successful navigation that finds no recorded time, and stopped when
        /// the state becomes Next.
        /// </summary>
        public ServiceSetupLogWatch DisplayTimeWathcer { get; set; }

        /// <summary>
        /// Stopped on every successful navigation; its start is not in this class.
        /// </summary>
        public ServiceSetupLogWatch LoadTimeWathcer { get; set; }
        #endregion

        #region ViewModelBaseのabstractプロパティ Override

        public override SubViewID ViewID => SubViewID.Undefined;

        public override SubViewID NextViewID => SubViewID.Undefined;

        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// Raised only from the ViewState setter, and only with the Next button type.
        /// </summary>
        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        /// <summary>
        /// Always empty; the setter ignores the value it is given.
        /// </summary>
        public override string ViewTitleName
        {
            get { return string.Empty; }
            protected set { }
        }

        /// <summary>
        /// 右ボタン1のプロパティ Descendant側はここを編集
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, isEnabled: false);

        /// <summary>
        /// 右ボタン2のプロパティ Descendant側はここを編集
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, isEnabled: false);

        /// <summary>
        /// 右ボタン3のプロパティ Descendant側はここを編集
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, isEnabled: false);

        /// <summary>
        /// 左ボタン1のプロパティ Descendant側はここを編集
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, isEnabled: false);

        /// <summary>
        /// 左ボタン2のプロパティ Descendant側はここを編集
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, isEnabled: false);

        /// <summary>
        /// Created by the field initializer, so the control already exists when the constructor
        /// subscribes to its events.
        /// </summary>
        public virtual WebView2 WebViewPage { get; set; } = new WebView2();

        /// <summary>
        /// Always false; assignments are ignored.
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            get { return false; }
            protected set { }
        }

        public ViewStateType ViewState
        {
            get
            {
                return viewState;
            }

            set
            {
                // While IsWaitingCallBack is true, every assignment is dropped, including Error
                // and Next, so the state is frozen until the flag is cleared.
                if (IsWaitingCallBack)
                {
                    return;
                }
                // Assigning the same value twice does nothing. This keeps a repeated Error from
                // marking the step failed again or raising another notification.
                if (viewState == value)
                {
                    return;
                }
                viewState = value;
                if (viewState == ViewStateType.Next)
                {
                    // Listening on the shared setup service is cancelled before the step is left.
                    SetupService?.CancelListening();

                    if (DisplayTimeWathcer != null)
                    {
                        DisplayTimeWathcer.StopTimeMeasure();
                    }
                    // The exit log is written on the thread pool without waiting for it, so the
                    // transition event below can fire before the log finishes.
                    Task.Run(async () =>
                    {
                        await WriteLogWithExit();
                    });
                    // The Next branch raises no PropertyChanged for ViewState; the view learns of
                    // it only through this event.
                    TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                }
                else
                {
                    if (viewState == ViewStateType.Error)
                    {
                        // Flagging a retry makes the next view load run Initialize again.
                        isNeedRetry = true;
                        ChangeStepStatus(StepStatus.Failed);
                    }
                    this.RaisePropertyChanged(() => ViewState);
                }
            }
        }

        /// <summary>
        /// Assigned only inside the assembly; while true it makes the ViewState setter ignore every
        /// change.
        /// </summary>
        public bool IsWaitingCallBack { get; internal set; }

        public bool ShouldShowBackButton
        {
            get
            {
                return shouldShowBackButton;
            }
            set
            {
                if (shouldShowBackButton == value)
                {
                    return;
                }
                shouldShowBackButton = value;
                this.RaisePropertyChanged(() => ShouldShowBackButton);
            }
        }

        /// <summary>
        /// The command is created once on first access and cached in retryLaterCommand.
        /// </summary>
        public RelayCommand RetryCommand => retryLaterCommand ?? (retryLaterCommand = new RelayCommand(delegate
        {
            OnReTryButtonClick();
        }));

        public RelayCommand SkipCommand => skipCommand ?? (skipCommand = new RelayCommand(delegate
        {
            // The flag is set before the state changes. Next then goes through the setter, so the
            // usual exit work runs unless the state was already Next or a callback is pending.
            isSkipedWithError = true;
            ViewState = ViewStateType.Next;
        }));

        public RelayCommand GoBackCommand => goBackCommand ?? (goBackCommand = new RelayCommand(delegate
        {
            DebugLog.WriteLog($"GoBack Clicked WebViewPage.CoreWebView2.CanGoBack: {WebViewPage.CoreWebView2?.CanGoBack}", DebugLog.LogTypeDebug);
            // Before the browser core exists, or when there is no earlier page in history, the
            // click does nothing.
            if (WebViewPage.CoreWebView2 == null)
            {
                return;
            }
            if (WebViewPage.CoreWebView2.CanGoBack)
            {
                WebViewPage.CoreWebView2.GoBack();
            }
        }));

        #endregion

        #region IViewLoadAware
        public RelayCommand ViewLoadedCommand => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async delegate
        {
            // Initialize runs on the first load and after any error or retry. A later load that
            // follows a successful page with no error does nothing, because firstTry was cleared
            // in ShowWebView.
            if (firstTry || isNeedRetry)
            {
                await Initialize();
            }
        }));
        #endregion

        #region コンストラクタ
        protected WebViewLayoutViewModelBase(SetupInformationContainer container, NavigationStepID stepID) : base(container, stepID)
        {
            //WebView2の初期化が完了した時の処理
            WebViewPage.CoreWebView2InitializationCompleted += InitializeCoreWebView2;
            //WebView2の初期化が完了し、ナビゲーションが完了したときの処理
            WebViewPage.NavigationCompleted += ShowWebView;
            // Every navigation start resets the state to Waiting and then sets the back button
            // visibility from the new URL.
            WebViewPage.NavigationStarting += delegate (object sender, CoreWebView2NavigationStartingEventArgs args)
            {
                ViewState = ViewStateType.Waiting;
                string uri = args.Uri;
                DebugLog.WriteLog("WebViewPage.NavigationStarting Uri: " + uri, DebugLog.LogTypeDebug);
                // Pages whose URL, without its query, contains the vendor id hide the back button;
                // any other page, including an unparsable URL, shows it.
                if (!IsUrlContainsVendorId(uri, "rendatix"))
                {
                    ShouldShowBackButton = true;
                }
                else
                {
                    ShouldShowBackButton = false;
                }
                DebugLog.WriteLog($"ShouldShowBackButton: {ShouldShowBackButton}", DebugLog.LogTypeDebug);
            };

            // The network handler is attached once per instance and keeps isInternetAvailable up
            // to date.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        /// <summary>
        /// GetLeftPart(UriPartial.Path) drops the query and fragment, so the id is only searched
        /// for in the scheme, authority and path. The search is case-sensitive, and relative or
        /// malformed URLs return false.
        /// </summary>
        private bool IsUrlContainsVendorId(string newUri, string vendorId = "rendatix")
        {
            if (Uri.TryCreate(newUri, UriKind.Absolute, out Uri uri) == false)
            {
                return false;
            }
            var result = uri.GetLeftPart(UriPartial.Path).Contains(vendorId);
            return result;
        }
        /// <summary>
        /// Starts as true. While it is false, ShowWebView ignores successful navigations.
        /// </summary>
        private bool isInternetAvailable = true;

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // When an adapter is up, the handler checks real internet access by opening a
            // connectivity test resource over HTTP.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                try
                {
                    // The response stream is opened and then disposed without being read; getting
                    // a response at all is what sets the flag.
                    using (WebClient client = new WebClient())
                    using (client.OpenRead("http://www.msftconnecttest.com/connecttest.txt"))
                    {
                        isInternetAvailable = true;
                    }
                }
                catch
                {
                    isInternetAvailable = false;
                    // A failed probe or a missing network both set Error. A network that comes
                    // back restores only the flag, not the state.
                    ViewState = ViewStateType.Error;
                }
            }
            else
            {
                isInternetAvailable = false;
                ViewState = ViewStateType.Error;
            }
        }

        #endregion

        #region メソッド
        /// <summary>
        /// The default does nothing and just completes an empty thread-pool task; subclasses
        /// override it to load their page.
        /// </summary>
        internal virtual async Task Initialize()
        {
            await Task.Run(delegate
            {
            });
        }

        /// <summary>
        /// The default exit log does nothing; subclasses override it. It is called without being
        /// awaited from the Next branch of ViewState.
        /// </summary>
        internal virtual async Task WriteLogWithExit()
        {
            await Task.Run(delegate
            {
            });
        }

        public async Task InitializeWebView()
        {
            // Only runs while the browser core is missing, so further calls after a successful
            // setup do nothing.
            if (WebViewPage.CoreWebView2 == null)
            {
                try
                {
                    // A null browser folder uses the installed WebView2 runtime, and the app's
                    // local root directory becomes the user data folder.
                    CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, DirectoryManager.LocalRootDirectoryPath);

                    await WebViewPage.EnsureCoreWebView2Async(environment);
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLog($"Failed initialization for WebView2 {ex}", DebugLog.LogTypeCritical);
                    ViewState = ViewStateType.Error;
                }

                App app = System.Windows.Application.Current as App;

                // Removing the handler before adding it keeps it registered at most once, even if
                // this runs again after a failed setup left the core null.
                app.OnAPPExiting -= OnAppClosing;

                app.OnAPPExiting += OnAppClosing;
            }
        }

        private void OnAppClosing(object sender, EventArgs e)
        {
            // Runs only if the core was created. Afterward WebViewPage is null, so any later
            // access to it must check for null.
            if (WebViewPage.CoreWebView2 != null)
            {
                WebViewPage.CoreWebView2.Stop();

                WebViewPage.Dispose();

                WebViewPage = null;

                // This is unnecessary in theory.
                // But this is necessary in this app.
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// WebView2の初期化のイベントハンドラ
        /// </summary>
        private void InitializeCoreWebView2(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // New-window requests are sent to NewWindowRequested, which opens http and https
                // links outside the app.
                WebViewPage.CoreWebView2.NewWindowRequested += NewWindowRequested;
                // WebView2の設定
                WebViewPage.CoreWebView2.Settings.AreDevToolsEnabled = false;          // 開発者ツールメニューを無効にする
                WebViewPage.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false; // コンテキストメニューを無効にする
                WebViewPage.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;// JavaScriptダイアログを無効にする
                WebViewPage.CoreWebView2.Settings.IsStatusBarEnabled = false;            // ステータスバーを無効にする
                WebViewPage.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;     // エラーページを無効にする
                WebViewPage.CoreWebView2.Settings.IsZoomControlEnabled = false;          // ズーム機能を無効にする
                WebViewPage.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;      // ブラウザのアクセラレータキー(F5やCtrl+Pなど)を無効にする
                WebViewPage.CoreWebView2.Settings.AreHostObjectsAllowed = false;         // ホストオブジェクトへのJavaScriptからのアクセスを禁止する
                WebViewPage.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;      // フォームの入力支援を無効
                WebViewPage.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;     // パスワードの自動保存を無効にする
                WebViewPage.CoreWebView2.Settings.IsPinchZoomEnabled = false;            // タッチ操作時の二本指による拡大縮小を無効にする
            }
            else
            {
                // The error log is written on the thread pool without awaiting it; the state
                // changes to Error right away.
                Task.Run(() =>
                {
                    return ServiceSetupLogInformation.Instance.WriteErrorLog("ES0401-00000000", this.SetupInformationContainer.SelectedDeviceInfo);
                });

                DebugLog.WriteLog($"Failed initialization for WebView2 {e.InitializationException}", DebugLog.LogTypeCritical);
                ViewState = ViewStateType.Error;
            }

        }

        private void ShowWebView(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                #region Check network avail

                // A successful navigation that completes while offline is dropped: the page is not
                // shown, and the state stays as NavigationStarting or the network handler left it.
                if (!isInternetAvailable)
                {
                    DebugLog.WriteLog($"ShowWebView: {ViewID}  NavigationSuccess and this.isInternetAvailable: false", DebugLog.LogTypeTrace);
                    return;
                }

                #endregion

                #region 表示計測開始レポート

                // The display timer is started only once, while it still has no recorded time.
                if (DisplayTimeWathcer != null &&
                    DisplayTimeWathcer.Time <= 0)
                {
                    DisplayTimeWathcer.StartTimeMeasure();
                }
                #endregion

                #region 読込計測設定
                if (LoadTimeWathcer != null)
                {
                    LoadTimeWathcer.StopTimeMeasure();
                }
                #endregion

                WebViewPage.Visibility = System.Windows.Visibility.Visible; // デフォルトロード後にパッと表示されてしまう為、表示を遅延
                DebugLog.WriteLog($"ShowingPage: {ViewID} / ShowingPageUrl: {WebViewPage.CoreWebView2.Source}", DebugLog.LogTypeTrace);
                // Clearing firstTry stops later view loads from re-initializing, and clearing
                // isWaittingResult cancels any pending delayed Error.
                firstTry = false;
                isWaittingResult = false;
                ViewState = ViewStateType.Show;
            }
            else
            {
                Task.Run(() =>
                {
                    return ServiceSetupLogInformation.Instance.WriteErrorLog("ES0401-00000002", this.SetupInformationContainer.SelectedDeviceInfo);
                });

                DebugLog.WriteLog($"Failed Access Uri: {ViewID} / WebErrorStatus: {e.WebErrorStatus} / HttpStatusCode: {e.HttpStatusCode} / Url: {WebViewPage.CoreWebView2.Source}", DebugLog.LogTypeCritical);

                #region オフライン環境の場合にビューの再取得を行うため。
                // On failure the task waits two seconds and sets Error only if no successful
                // navigation cleared the flag in the meantime. For example, a failure followed by
                // a success one second later stays in Show.
                isWaittingResult = true;

                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));

                    if (isWaittingResult)
                    {
                        ViewState = ViewStateType.Error;
                        isWaittingResult = false;
                    }
                });
                #endregion
            }
        }

        private void NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // The event is recorded, and Handled is set so WebView2 opens no window of its own.
            ServiceSetupLogInformation.Instance.OpenLearnMoreLink = ServiceSetupLogInformation.EventPattern.Occurred;
            e.Handled = true;
            // Only absolute http and https links are passed to Process.Start; any other scheme is
            // silently dropped.
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri newUri) &&
                (newUri.Scheme == Uri.UriSchemeHttp || newUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(newUri.AbsoluteUri);
            }
        }

        #endregion

        #region 列挙
        /// <summary>
        /// Waiting is used while a page loads, Show after a successful load, Next to leave the
        /// step, and Error after a failure.
        /// </summary>
        public enum ViewStateType
        {
            Waiting,
            Show,
            Next,
            Error,
        }
        #endregion

        #region DelegateCommand側にDelegate登録
        public override async void OnReTryButtonClick()
        {
            // The base handler runs first, then the step flags a retry, returns to Waiting, stops
            // listening and reloads through Initialize.
            base.OnReTryButtonClick();

            isNeedRetry = true;
            // This assignment is ignored while IsWaitingCallBack is true, but Initialize still
            // runs.
            ViewState = ViewStateType.Waiting;
            SetupService?.CancelListening();
            await Initialize();
        }
        /// <summary>
        /// Stays true until the first successful navigation, so the first view load always runs
        /// Initialize.
        /// </summary>
        internal bool firstTry = true;
        #endregion

        #region ZaldenoSetupServiceのインスタンス
        public ZaldenoSetupService SetupService
        {
            get { return setupService; }
            internal set
            {
                // Assigning the service that is already set does nothing. Assigning a new one
                // cancels listening on the old service, which is shared by every instance.
                if (setupService != value)
                {
                    setupService?.CancelListening();

                    setupService = value;
                }
            }
        }
        #endregion
    }
}
