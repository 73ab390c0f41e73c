/*
 * Shows the download of the full setup package, follows its progress and outcome, and offers Retry
 * on failure and a next-to-installation button on success. When the view loads, ViewLoadedCommand
 * fixes the destination folder, clears an extraction folder and calls DownloadFullPackage.
 * DownloadFullPackage creates a fresh package control service on each call and maps the download
 * result to a ViewState. Each ViewState change refreshes the title and, through
 * RaiseTransitionButtonState, the Retry and Next buttons. The Next button runs the service from
 * the latest download, and that field is set only by DownloadFullPackage.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System.IO;
using System.Threading.Tasks;
using R = EasySetup.App.Properties.Resources;

namespace EasySetup.App.ViewModel.Sub
{
    public class DownloadViewModel : SubViewModelBase
    {
        #region フィールド

        /// <summary>
        /// Null until the first DownloadFullPackage call, then replaced on every attempt;
        /// OnRTrans3ButtonClickCommand runs the instance from the latest attempt.
        /// </summary>
        private PackageControlBaseService fullPackageControlService;

        /// <summary>
        /// Starts as Undefined (the enum default) until the first download sets Downloading.
        /// </summary>
        private ViewStateType viewState;
        private int progress;

        private RelayCommand viewLoadedCommand;

        #endregion

        #region プロパティ

        /// <summary>
        /// このViewのID
        /// </summary>
        public override SubViewID ViewID { get => SubViewID.DownloadView; }

        /// <summary>
        /// 遷移先のビューID
        /// </summary>
        public override SubViewID NextViewID { get => SubViewID.SelectDownloadDirectoryView; }

        /// <summary>
        /// 遷移元のビューID
        /// </summary>
        public override SubViewID BackViewID { get => SubViewID.Undefined; }

        /// <summary>
        /// ビューの表示状態を表す列挙型
        /// </summary>
        public enum ViewStateType
        {
            Undefined = 0,
            Downloading,
            DownloadCompleted,
            DownloadCanceled,
            FailedToDownload,
            InsufficientDiskSpace
        }

        /// <summary>
        /// ビューの表題
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                // The title follows ViewState; DownloadCanceled and Undefined have no title of
                // their own and give an empty string.
                switch(ViewState)
                {
                    case ViewStateType.Downloading:
                        return R.DOWNLOADING_VIEW_TITLE;
                    case ViewStateType.DownloadCompleted:
                        return R.DOWNLOAD_COMPLETED_VIEW_TITLE;
                    case ViewStateType.FailedToDownload:
                        return R.FAILED_TO_DOWNLOAD_VIEW_TITLE;
                    case ViewStateType.InsufficientDiskSpace:
                        return R.INSUFFICIENT_DISK_SPACE_VIEW_TITLE;
                    default:
                        return string.Empty;
                }
            }
            // Assignments are ignored; the title is always derived from ViewState.
            protected set { }
        }

        /// <summary>
        /// ウィンドウを閉じるボタンの有効
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            // Closing the window is allowed in every state, including mid-download.
            get => true;
            protected set { }
        }

        /// <summary>
        /// 現在の表示状態を取得します。
        /// 表示状態によって、コントロールの表示／非表示によって切り替えるために参照します。
        /// </summary>
        public ViewStateType ViewState
        {
            get => viewState;
            set
            {
                if (viewState != value)
                {
                    viewState = value;
                    RaisePropertyChanged(() => ViewState);
                    // ViewTitleName is computed from ViewState, so its change is raised here; the
                    // button update comes after the assignment because RaiseTransitionButtonState
                    // reads the viewState field.
                    RaisePropertyChanged(() => ViewTitleName);
                    RaiseTransitionButtonState();
                }
            }
        }

        /// <summary>
        /// ダウンロードの進捗状況
        /// </summary>
        public int Progress
        {
            get => progress;
            set
            {
                if (progress != value)
                {
                    progress = value;
                    RaisePropertyChanged(() => Progress);
                    // ProgressText formats Progress, so it is refreshed on every change; e.g.
                    // Progress 37 passes 37 as the format argument.
                    RaisePropertyChanged(() => ProgressText);
                }
            }
        }

        /// <summary>
        /// 進捗表示用のテキスト
        /// </summary>
        public string ProgressText { get => string.Format(R.DOWNLOADING_GUIDANCE_MESSAGE, Progress); }

        public RelayCommand ViewLoadedCommand
        {
            get => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () =>
                {
                    // The destination (the folder chosen before, else the default) is set before cleanup and download because
                    // DownloadFullPackage and Retry both read it from the container.
                    if (string.IsNullOrEmpty(SetupInformationContainer.DownloadDestinationDirectoryPath))
                    {
                        SetupInformationContainer.DownloadDestinationDirectoryPath = DirectoryManager.DownloadCurrentDirectoryPath;
                    }
                    // Runs on every load of the view, before the download and whether or not the
                    // destination was just filled in.
                    DirectoryManager.CleanV1ExtractDirectory();
                    // The async lambda returns to the caller at the first await; later changes
                    // reach the view through the ViewState and Progress setters.
                    await DownloadFullPackage();
                }));
        }

        /// <summary>
        /// 上のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 右のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 右のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.NextToInstallation, true, false);

        /// <summary>
        /// 左のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Retry, true, false);

        /// <summary>
        /// 左のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        #endregion

        #region メソッド

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public DownloadViewModel(SetupInformationContainer container) : base(container)
        {
        }

        /// <summary>
        /// 左のボタンLTransが押下された時に実行されるコマンドです。<see cref="TransitionButtonDispObj.TransitionButtonType.Retry"/>のみで使用します。
        /// </summary>
        /// <returns>処理の結果、画面の遷移を行う場合は<see cref="TransitionActionType.Transitional"/>を返します。</returns>
        public async override Task<TransitionActionType> OnLTrans1ButtonClickCommand()
        {
            // Retry repeats the whole download with a new service and the same destination;
            // returning Normal rather than Transitional keeps the user on this view.
            await DownloadFullPackage();
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// 右のボタンRTransが押下された時に実行されるコマンドです。<see cref="TransitionButtonDispObj.TransitionButtonType.NextToInstallation"/>や<see cref="TransitionButtonDispObj.TransitionButtonType.Close"/>等で使用します。
        /// </summary>
        /// <returns>処理の結果、画面の遷移を行う場合は<see cref="TransitionActionType.Transitional"/>を返します。</returns>
        public async override Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // Runs the downloaded package with no status callback and no options; the run result
            // is not examined, and the view stays where it is.
            await fullPackageControlService.RunAsync(null, null);
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// フルセットアップを行います
        /// </summary>
        private async Task DownloadFullPackage()
        {
            // Creates the destination folder and any missing parents; an existing folder is left
            // in place, so retries reuse it.
            Directory.CreateDirectory(SetupInformationContainer.DownloadDestinationDirectoryPath);
            // The package URL comes from the default language entry of the full package in the
            // download list result held by the container.
            FileLanguageInfo fileLanguageInfo = this.SetupInformationContainer.DownloadListRequestResult.GetFullPackageInfo().GetDefaultFileLanguageInfo();
            // A new service per attempt, so a retry after failure or cancel starts from a fresh
            // instance.
            fullPackageControlService = PackageControlBaseService.CreateService(SoftwareID.FullPackageV1, fileLanguageInfo.URL, null);

            // Setting Downloading first makes Retry visible but disabled while the download runs;
            // on a retry from a failure this is a real state change, so the title and buttons are
            // raised again.
            ViewState = ViewStateType.Downloading;
            var result = await fullPackageControlService.DownloadAsync((p) =>
            {
                // Progress reports may come from another thread; CheckBeginInvokeOnUI applies them
                // on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Progress = p.Progress;
                });
            }, SetupInformationContainer.DownloadDestinationDirectoryPath);

            // Each failure kind resets Progress to 0 before its state is set, so a retry's
            // progress text does not start from a stale percentage; success keeps the last value.
            // An unlisted error type leaves the view in Downloading with Retry disabled.
            switch (result.ErrorType)
            {
                case DownloadErrorType.Success:
                    ViewState = ViewStateType.DownloadCompleted;
                    break;
                case DownloadErrorType.FailedToDownload:
                    Progress = 0;
                    ViewState = ViewStateType.FailedToDownload;
                    break;
                case DownloadErrorType.InsufficientDiskSpace:
                    Progress = 0;
                    ViewState = ViewStateType.InsufficientDiskSpace;
                    break;
                case DownloadErrorType.Canceled:
                    Progress = 0;
                    ViewState = ViewStateType.DownloadCanceled;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 上下各ボタンの状態を変更します。
        /// </summary>
        private void RaiseTransitionButtonState()
        {
            // Reads the field rather than the property, so it must run after viewState has been
            // assigned, as the ViewState setter does.
            switch (viewState)
            {
                case ViewStateType.Downloading:
                    LTrans1Button.IsEnabled = false; // Retry Button
                    LTrans1Button.IsVisible = true;
                    break;
                case ViewStateType.DownloadCompleted:
                    // After success Retry is hidden and the next-to-installation button is
                    // enabled.
                    LTrans1Button.IsEnabled = false; // Retry Button
                    LTrans1Button.IsVisible = false;
                    RTrans3Button.IsEnabled = true; // NextToInstallation Button
                    break;
                default:
                    // Failure, lack of disk space, cancel and Undefined all leave Retry visible
                    // and enabled.
                    LTrans1Button.IsEnabled = true; // Retry Button
                    LTrans1Button.IsVisible = true;
                    break;
            }
        }
        #endregion
    }
}
