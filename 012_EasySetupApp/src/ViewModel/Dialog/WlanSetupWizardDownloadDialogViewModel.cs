/*
 * Drives a dialog that downloads the WLAN setup wizard, runs it, and reports the outcome to the
 * dialog service's listener. Once the view has rendered, StartDownload downloads through the
 * control service chosen in the constructor and pushes progress onto the UI thread. A successful
 * download moves to Running, and ExecuteWlanSetupWizard then launches the wizard with the language
 * taken from the setup container. ViewState decides both the status text and whether Cancel can
 * run. Listener callbacks report the result: ProgressCompleted on success, ProgressCanceled on
 * cancel, and ProgressErrorOccured when the user confirms a failure with OK.
 */
using EasySetup.App.Presentation;
using EasySetup.Core;
using EasySetup.Core.Log;
using EasySetup.Core.PackageControl;
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Resouces = EasySetup.App.Properties.Resources;

namespace EasySetup.App.ViewModel.Dialog
{
    public class WlanSetupWizardDownloadDialogViewModel : ViewModelBase
    {
        #region フィールド

        /// <summary>
        /// Its listener receives the completion, cancel and error callbacks, and the service itself
        /// is passed back to each callback as the sender.
        /// </summary>
        private WlanSetupWizardDownloadDialogService dialogService;
        /// <summary>
        /// Either a WlanWizardControlService or a WlanWizardOdmControlService, picked by
        /// CreateWlanWizControlServiceInstance; the same instance both downloads and runs the
        /// wizard.
        /// </summary>
        private WlanWizardControlBaseService wlanSetupWizardControlService;
        /// <summary>
        /// Language captured from the container at construction and passed to the wizard run as its
        /// only install option.
        /// </summary>
        private AppLangID appLangID;

        private bool isEnabledWindowClose;
        private int downloadProgress;

        private RelayCommand viewContentRenderedCommand;
        private RelayCommand okCommand;
        private RelayCommand cancelCommand;

        #endregion

        #region プロパティ

        /// <summary>
        /// 画面の表示状態を表す列挙型
        /// </summary>
        public enum ViewStateType
        {
            Undefined = 0,
            Downloading,
            Running,
            FailedToDownload,
        }

        /// <summary>
        /// Starts as Downloading, so Cancel can already execute at the first render, before
        /// StartDownload changes anything.
        /// </summary>
        private ViewStateType viewState = ViewStateType.Downloading;
        /// <summary>
        /// 画面の表示状態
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
                    // StatusMessage is computed from ViewState, so its change is raised here too;
                    // without RaiseCanExecuteChanged the Cancel button would keep the enabled
                    // state it had under the previous ViewState.
                    RaisePropertyChanged(() => StatusMessage);
                    CancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// ウィンドウを閉じるボタンの有効
        /// </summary>
        public bool IsEnabledWindowClose
        {
            get => isEnabledWindowClose;
            set
            {
                if (isEnabledWindowClose != value)
                {
                    isEnabledWindowClose = value;
                    RaisePropertyChanged(() => IsEnabledWindowClose);
                }
            }
        }

        /// <summary>
        /// ダウンロードの進捗状況
        /// </summary>
        public int DownloadProgress
        {
            get => downloadProgress;
            set
            {
                if (downloadProgress != value)
                {
                    downloadProgress = value;
                    RaisePropertyChanged(() => DownloadProgress);
                    // StatusMessage embeds the progress value, so it is refreshed on each progress
                    // change.
                    RaisePropertyChanged(() => StatusMessage);
                }
            }
        }

        /// <summary>
        /// 状態メッセージ
        /// </summary>
        public string StatusMessage
        {
            // Downloading and Running both show the progress message, so the last download
            // percentage stays on screen while the wizard runs; for example progress 100 is passed
            // as the format argument. Undefined yields null.
            get => ViewState switch
            {
                ViewStateType.Downloading or
                ViewStateType.Running
                => string.Format(Resouces.DOWNLOADING_GUIDANCE_MESSAGE, DownloadProgress),

                ViewStateType.FailedToDownload
                => Resouces.FAILED_TO_DOWNLOAD_WLAN_WIZARD_GUIDANCE_MESSAGE,

                _ => null,
            };
        }

        /// <summary>
        /// Viewのレンダリング完了時コマンド
        /// </summary>
        public RelayCommand ViewContentRenderedCommand
        {
            get => viewContentRenderedCommand ?? (viewContentRenderedCommand = new RelayCommand(async () =>
            {
                IsEnabledWindowClose = false;
                // The async lambda returns to the command's caller at the first await;
                // StartDownload carries on afterwards and finishes through ViewState changes or
                // listener calls.
                await StartDownload();
            }));
        }

        /// <summary>
        /// OKボタン押下時コマンド
        /// </summary>
        public RelayCommand OkCommand
        {
            get => okCommand ?? (okCommand = new RelayCommand(() =>
            {
                // OK hands the failure to the listener, passing the dialog service as the sender.
                dialogService.GetListener().ProgressErrorOccured(dialogService);
            }));
        }

        /// <summary>
        /// Cancelボタン押下時コマンド
        /// </summary>
        public RelayCommand CancelCommand
        {
            get => cancelCommand ?? (cancelCommand = new RelayCommand(() =>
            {
                // Cancel only asks the service to stop; the Canceled result that follows is
                // handled in StartDownload, which notifies the listener.
                wlanSetupWizardControlService.CancelDownload();
            },() => ViewState == ViewStateType.Downloading));
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        private async Task StartDownload()
        {
            // With no service nothing can be downloaded, so no listener is called and the dialog
            // stays on the failure message until OK is pressed.
            if (wlanSetupWizardControlService == null)
            {
                ViewState = ViewStateType.FailedToDownload;
                return;
            }
            // Progress reports may arrive off the UI thread; CheckBeginInvokeOnUI runs the update
            // directly when already on the UI thread and queues it there otherwise, so bindings
            // change on the dispatcher.
            var result = await wlanSetupWizardControlService.DownloadAsync((p) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    DownloadProgress = p.Progress;
                });
            }, DirectoryManager.DownloadCurrentDirectoryPath);

            // Download failure and lack of disk space show the same failure screen; cancel changes
            // no state and goes straight to the listener; any other error type leaves the dialog
            // in Downloading.
            switch (result.ErrorType)
            {
                case DownloadErrorType.Success:
                    // Running is set before the wizard starts, which disables Cancel because its
                    // canExecute requires Downloading.
                    ViewState = ViewStateType.Running;
                    await ExecuteWlanSetupWizard();
                    break;
                case DownloadErrorType.FailedToDownload:
                case DownloadErrorType.InsufficientDiskSpace:
                    ViewState = ViewStateType.FailedToDownload;
                    break;
                case DownloadErrorType.Canceled:
                    dialogService.GetListener().ProgressCanceled(dialogService);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wlan設定ウィザードを実行します。
        /// </summary>
        private async Task ExecuteWlanSetupWizard()
        {
            var installOption = new InstallOption
            {
                AppLangID = appLangID,
            };

            // The status callback is empty, so nothing about the running wizard is shown beyond
            // the Running state.
            var result = await wlanSetupWizardControlService.RunAsync((status) =>
            {

            }, installOption);

            if (result.ErrorType == RunErrorType.Success)
            {
                // On success the control service itself is handed to the listener along with the
                // dialog service.
                dialogService.GetListener().ProgressCompleted(dialogService, wlanSetupWizardControlService);
            }
            else
            {
                // Logs the error as "ErrorType(SubErrorCode)", then reuses the download-failure
                // state so the user gets the same failure message and OK path as for a failed
                // download.
                DebugLog.WriteLog("Failed to execute WLAN Setup Wizard.", DebugLog.LogTypeCritical, result.ErrorType.ToString() + "(" + result.SubErrorCode.ToString() + ")");
                ViewState = ViewStateType.FailedToDownload;
            }
        }

        #endregion

        #region コンストラクター

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public WlanSetupWizardDownloadDialogViewModel(WlanSetupWizardDownloadDialogService dialogService, SetupInformationContainer container)
        {
            this.dialogService = dialogService;
            // May return null when the download list holds no wizard URL; StartDownload then
            // shows the download failure state.
            this.wlanSetupWizardControlService = CreateWlanWizControlServiceInstance(container);
            // The language is read once here; later changes to container.SelectedLangID do not
            // reach the wizard run.
            appLangID = container.SelectedLangID;
        }

        /// <summary>
        /// Wlan定ウィザード制御クラスのインスタンスを作成します。
        /// </summary>
        /// <param name="container">設定情報コンテナー</param>
        /// <returns>Wlan設定ウィザード制御クラスのインスタンス</returns>
        WlanWizardControlBaseService CreateWlanWizControlServiceInstance(SetupInformationContainer container)
        {
            // 通常モードの場合は、WLAN設定ウィザードの情報から、Wlan定ウィザード制御クラスのインスタンスを作成します。
            var url = container.DownloadListRequestResult?.GetWlanWizPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
            // Each null-conditional step turns a missing result, package or language entry into a
            // null URL, which skips this branch; when both packages have URLs, the normal wizard
            // wins over the ODM one.
            if (!string.IsNullOrEmpty(url))
            {
                // The model list may be null when no product is selected; it is passed on as it
                // is.
                var applicableMdlList = container.SelectedProduct?.Product?.MdlList;
                return new WlanWizardControlService(url, SoftwareID.WlanWizard, applicableMdlList);
            }

            // カスタマイズモードの場合は、カスタマイズWLAN設定ウィザードの情報から、Wlan定ウィザード制御クラスのインスタンスを作成します。
            url = container.DownloadListRequestResult?.GetWlanWizOdmPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
            if (!string.IsNullOrEmpty(url))
            {
                // The ODM service is created without a model list.
                return new WlanWizardOdmControlService(url, SoftwareID.WlanWizardOdm);
            }

            // Neither package has a URL.
            return null;
        }
        #endregion
    }
}
