/*
 * Runs the software selection screen: on load it sets the download folder, builds one display
 * object per downloadable and non-excluded package, and picks Standard or Custom install. Checking
 * a package while in Standard mode switches to Custom. Switching to Standard clears every check,
 * and autoUnchecking keeps that clearing from switching back. RaiseTransitionButtonState and the
 * folder setter together decide whether Next is enabled. For network devices where the driver
 * ranking puts IPP first, a confirm dialog is shown and all packages except the full package are
 * disabled. Next writes the folder, install type and a PackageControlContainer of chosen packages
 * into the shared SetupInformationContainer.
 */
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.PackageControl;
using static EasySetup.Core.SettingInformation.ApplicationSettings;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{

    /// <summary>
    /// ソフトウェア選択画面のビューモデルです。
    /// </summary>
    public class SelectSoftwareViewModel : NavigationLayoutViewModelBase
    {
        #region Field

        /// <summary>
        /// True only while UncheckAllSoftware runs from the SelectedInstallType setter, so
        /// SoftwareDispObj_PropertyChanged ignores those programmatic unchecks.
        /// </summary>
        private bool autoUnchecking = false;//自動チェックマーク付与抑止フラグ
        /// <summary>
        /// Starts as Standard, so assigning Standard on load with this default raises nothing and
        /// clears nothing.
        /// </summary>
        private InstallType selectedInstallType = InstallType.Standard;//選択中のインストール種別
        /// <summary>
        /// Backing field for DownloadDirectoryPath; its setter also drives the Next button.
        /// </summary>
        private string downloadDirectoryPath;//DL先パス

        private RelayCommand viewLoadedCommand;
        private RelayCommand selectDirectoryCommand;
        #endregion //Field

        #region Property

        /// <summary>
        /// 当該画面のListID。
        /// </summary>
        public override SubViewID ViewID
        {
            get { return SubViewID.SelectSoftwareView; }
        }

        /// <summary>
        /// 次画面のListID。
        /// </summary>
        /// <exception cref=" System.Collections.Generic.KeyNotFoundException">
        ///     一覧にListIDが登録されていない</exception>
        public override SubViewID NextViewID
        {
            get { return SubViewID.DownloadAndInstallView; }
        }

        /// <summary>
        /// 前画面のListID。
        /// </summary>
        /// <exception cref=" System.Collections.Generic.KeyNotFoundException">
        ///     一覧にListIDが登録されていない</exception>
        public override SubViewID BackViewID
        {
            get { return SubViewID.SelectDeviceView; }
        }

        /// <summary>
        /// ビュータイトル。
        /// </summary>
        public override string ViewTitleName
        {
            get { return Resources.SELECT_SOFTWARE_VIEW_TITLE; }
            protected set { ; }    // 処理なし
        }

        /// <summary>
        /// ウィンドウを閉じるボタンの表示/非表示にﾊﾞｲﾝﾄﾞされる値を取得または設定します。
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            get { return true; }     // 領域チェックしない
            protected set { ; }    // 処理なし
        }

        /// <summary>
        /// 標準インストール有効かを取得します。
        /// </summary>
        public bool StandardInstallAvaiable
        {
            // True unless the customization settings exclude Standard; when CustomizeInformation
            // or the exclusion entry is missing the comparison is null != Standard, so it is true.
            get { return ApplicationService.Instance.Settings.CustomizeInformation?.ExclusionInstallTypeInformation?.InstallType != InstallType.Standard; }
        }

        /// <summary>
        /// カスタムインストール有効かを取得します。
        /// </summary>
        public bool CustomInstallAvaiable
        {
            // Same rule for Custom: true unless the settings exclude Custom, including when the
            // settings have no exclusion entry.
            get { return ApplicationService.Instance.Settings.CustomizeInformation?.ExclusionInstallTypeInformation?.InstallType != InstallType.Custom; }
        }

        /// <summary>
        /// ダウンロード先のフォルダパスを取得、設定。
        /// </summary>
        public string DownloadDirectoryPath
        { 
            get { return downloadDirectoryPath; }
            set
            {
                if (downloadDirectoryPath != value)
                {
                    downloadDirectoryPath = value;
                    RaisePropertyChanged(() => DownloadDirectoryPath);
                    // While the path names an existing folder, Next follows the software choice;
                    // otherwise, a null or empty path included, it is disabled. The check runs only
                    // when the value actually changes.
                    if (Directory.Exists(DownloadDirectoryPath))
                    {
                        // Recomputes Next from the install type and selections, so a valid folder
                        // alone does not enable Next in Custom mode.
                        RaiseTransitionButtonState();
                    }
                    else
                    {
                        RTrans3Button.IsEnabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// 選択されているインストール種別。
        /// </summary>
        public InstallType SelectedInstallType
        {
            get { return selectedInstallType; }
            set
            {
                if (selectedInstallType != value)
                {
                    // Notify first, then clear checks, then recompute Next, so the button reflects
                    // the state after the clearing.
                    selectedInstallType = value;
                    RaisePropertyChanged(() => SelectedInstallType);

                    //標準の場合は全部外す
                    if (SelectedInstallType == InstallType.Standard)
                    {
                        // Each IsSelected change raises the item's PropertyChanged; without this
                        // flag the handler would set Custom again on the first uncheck and undo
                        // the switch to Standard.
                        autoUnchecking = true;
                        UncheckAllSoftware();
                        autoUnchecking = false;
                    }
                    RaiseTransitionButtonState();
                }
            }
        }
        /// <summary>
        /// ソフトウェアリストのデータコレクション。
        /// </summary>
        public ObservableCollection<SoftwareDispObj> SoftwareDispObjCollection { get; } = new ObservableCollection<SoftwareDispObj>();

        /// <summary>
        /// View読込みイベント発生時実行コマンド。
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? ( viewLoadedCommand = new RelayCommand( () =>
                    {
                        // Set before the list is built, so the folder check runs first and may
                        // disable Next.
                        DownloadDirectoryPath = DefaultSettingService.Instance.DownloadDirectoryPath;
                        // Builds the list before the install type is assigned, because switching
                        // to Standard unchecks and Custom mode evaluates selections in that list.
                        UpdateSoftwareDispObjCollection();
                        //初期のインストール種別は標準
                        SelectedInstallType = StandardInstallAvaiable?InstallType.Standard:InstallType.Custom;

                        // The same condition also decides, inside UpdateSoftwareDispObjCollection,
                        // which packages are disabled.
                        if(ShouldShowIppConfirm())
                        {
                            // IPP 優先の確認ウィンドウ
                            IPPConfirmDialogService dialog = new IPPConfirmDialogService();
                            dialog.Show();

                            //チェックを更新（ IPP チェック状態を反映 ）
                            UpdateSoftwareDispObjCollection();
                        }
                    }) );
            }
        }
        /// <summary>
        /// ディレクトリ選択を呼び出すコマンド。
        /// </summary>
        public RelayCommand SelectDirectoryCommand
        {
            get
            {
                return selectDirectoryCommand ?? (selectDirectoryCommand = new RelayCommand(() =>
                {
                    // Opens the folder picker at the current path; a result that is not an
                    // existing folder, including null when nothing is chosen, leaves the path
                    // unchanged.
                    var dir = CommonOpenFileDialogService.SelectDirectory(DownloadDirectoryPath);
                    if (Directory.Exists(dir))
                    {
                        DownloadDirectoryPath = dir;
                    }
                }));
            }
        }
        #endregion //Property

        #region Control

        /// <summary>
        /// 右列ボタン1。
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 右列ボタン2。
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Back, true, true);

        /// <summary>
        /// 右列ボタン3。
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, true);

        #endregion

        #region NoDisp

        /// <summary>
        /// 左列ボタン1。
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 左列ボタン2。
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        #endregion //NoDisp

        #region Function

        /// <summary>
        /// 画面情報コンテナを指定して初期化します。
        /// </summary>
        /// <param name="container">
        ///     画面情報コンテナ。</param>
        public SelectSoftwareViewModel(SetupInformationContainer container) : base (container, NavigationStepID.SelectSoftware)
        {
        }

        /// <summary>
        /// [中止]ﾎﾞﾀﾝ押下時の処理。
        /// </summary>
        /// <returns>
        ///     画面遷移種別。</returns>
        public async override Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            HWSetupLogInformation.Instance.SelectSoftwareResult = HWSetupLogInformation.ResultType.Close;

            return TransitionActionType.Normal;
        }

        /// <summary>
        /// [次へ]ﾎﾞﾀﾝ押下時の処理。
        /// </summary>
        /// <returns>
        ///     画面遷移種別。</returns>
        public async override Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            //DL先パスを指定
            SetupInformationContainer.DownloadDestinationDirectoryPath = DownloadDirectoryPath;
            //インストール種別を指定
            SetupInformationContainer.InstallType = SelectedInstallType;
            //標準の場合は有効/無効を切り替えてインストール可否を判定する
            PackageControlContainer packageControlContainer = new PackageControlContainer();

            // Custom adds every listed package with its own check state. Standard adds only
            // enabled packages, all as selected. Example: three packages in Standard with one
            // disabled give two entries, both true.
            foreach (var item in SoftwareDispObjCollection)
            {
                if(SelectedInstallType == InstallType.Custom)
                {
                    packageControlContainer.Add(item.PackageControlService, item.IsSelected);
                }
                else if (SelectedInstallType == InstallType.Standard && item.IsEnabled)
                {
                    packageControlContainer.Add(item.PackageControlService, true);
                }
            }
            // Logged as a pass before the container is stored; both happen only on this Next path.
            HWSetupLogInformation.Instance.SelectSoftwareResult = HWSetupLogInformation.ResultType.Pass;

            //画面情報コンテナにソフトウェア種別を設定
            SetupInformationContainer.PackageControlContainer = packageControlContainer;
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// ソフトウェアリストを更新する。
        /// </summary>
        private void UpdateSoftwareDispObjCollection()
        {
            foreach (var item in SoftwareDispObjCollection)
            {
                // Handlers are detached before clearing, so replaced objects no longer call back
                // into this view model.
                item.PropertyChanged -= SoftwareDispObj_PropertyChanged;
            }

            SoftwareDispObjCollection.Clear();

            foreach (var item in GetAvaiableSoftwareInfoList())
            {
                // Undefined entries are skipped and get no display object or handler.
                if (item.Item1 != SoftwareID.Undefined)
                {
                    var softwareDispObj = new SoftwareDispObj(item.Item1, item.Item2);
                    softwareDispObj.PropertyChanged += SoftwareDispObj_PropertyChanged;
                    //本体ソフト以外のものは無効にしておく
                    if (ShouldShowIppConfirm() && item.Item1 != SoftwareID.FullPackageV2)
                    {
                        // In the IPP case only the full package stays enabled, so a Standard
                        // install then passes only that package on.
                        softwareDispObj.IsEnabled = false;
                    }
                    SoftwareDispObjCollection.Add(softwareDispObj);
                }
            }
        }

        /// <summary>
        /// データオブジェクトのプロパティ変更通知イベントハンドラ。
        /// </summary>
        /// <param name="sender">
        ///     送信元オブジェクト。</param>
        /// <param name="e">
        ///     イベントデータ。</param>
        private void SoftwareDispObj_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //カスタム変更イベントの場合
            if ((e.PropertyName == nameof(SoftwareDispObj.IsSelected)) && !autoUnchecking)
            {
                //既にカスタムインストールの場合はボタン状態のみ更新する
                if (SelectedInstallType == InstallType.Custom)
                {
                    // Only IsSelected changes made by the user count. In Custom mode only the
                    // button is recomputed; from Standard the switch to Custom runs
                    // RaiseTransitionButtonState through the setter.
                    RaiseTransitionButtonState();
                }
                else
                {
                    //カスタムインストール状態に変更する
                    SelectedInstallType = InstallType.Custom;
                }
            }
        }

        /// <summary>
        /// Returns pairs of software ID and download URL in the order of Enum.GetValues, which is
        /// by underlying value. Only the four IDs in the switch can appear.
        /// </summary>
        private List<(SoftwareID, string)> GetAvaiableSoftwareInfoList()
        {
            List<(SoftwareID, string)> list = new List<(SoftwareID, string)>();
            DownloadListRequestResult result = SetupInformationContainer.DownloadListRequestResult;

            // Every SoftwareID value is visited; values with no case reach default, where continue
            // moves on to the next ID.
            foreach (SoftwareID item in ((SoftwareID[])Enum.GetValues(typeof(SoftwareID))).ToList())
            {
                string furl = null;
                switch (item)
                {
                    case SoftwareID.FullPackageV2:
                        // Each case follows package info, then default-language file info, then
                        // URL, and stops with null at any missing step.
                        furl = result.GetFullPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
                        break;
                    case SoftwareID.iPrintAndScan:
                        furl = result.GetIPrintAndScanPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
                        break;
                    case SoftwareID.FirmwareUpdateTool:
                        furl = result.GetFirmwareUpdateToolPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
                        break;
                    case SoftwareID.FirmwareUpdateToolOdm:
                        furl = result.GetFirmwareUpdateToolOdmPackageInfo()?.GetDefaultFileLanguageInfo()?.URL;
                        break;
                    default:
                        continue;
                }

                // A package with a null or empty URL is left out of the list entirely.
                if (!string.IsNullOrEmpty( furl))
                {
                    //除外指定では無いかチェックする
                    List<SoftwareIDInformationData> list2 = ApplicationService.Instance.Settings?.CustomizeInformation?.ExclusionSoftwareIDInformation;

                    // With no exclusion list every package that has a URL is kept; otherwise a
                    // package is dropped when its ID appears in the list.
                    if (list2 == null ||
                        !list2.Any( e => e.SoftwareID == item))
                    {
                        list.Add((item, furl));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// インストール可実行/不可ボタンの状態変更通知。
        /// </summary>
        private void RaiseTransitionButtonState()
        {
            // Install types other than Standard and Custom leave the button as it is.
            switch (SelectedInstallType)
            {
                case InstallType.Standard:
                    RTrans3Button.IsEnabled = true;
                    break;
                case InstallType.Custom:
                    // Already-installed packages are ignored. Example: if the only checked package
                    // is AlreadyInstalled, Next is disabled.
                    RTrans3Button.IsEnabled =
                        SoftwareDispObjCollection.Where( e => e.SetupPattern != SetupPattern.AlreadyInstalled).
                        Any(o=>o.IsSelected);
                    break;
            }
        }

        //すべてのソフトウェアにチェックを外す
        private void UncheckAllSoftware()
        {
            foreach (var item in SoftwareDispObjCollection)
            {
                // Each assignment raises PropertyChanged on the item; the caller sets
                // autoUnchecking around this loop so the handler ignores these changes.
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// IPP優先の確認ウィンドウを表示するかどうか
        /// </summary>
        private bool ShouldShowIppConfirm()
        {
            FoundDeviceInfo selectedDeviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            // All four conditions must hold: network connection, not a USB scanner, Windows
            // protected print mode off, and driver ranking with IPP first. Any one failing gives
            // false, so there is no dialog and no package is disabled.
            return selectedDeviceInfo.ConnectionType == ConnectionTypes.Network &&
                !selectedDeviceInfo.IsUSBScanner &&
                !EnvironmentService.IsWindowsProtectedPrintModeOn() &&
                EnvironmentService.IsDriverRankingIppFirst();
        }

        #endregion Function
    }
}
