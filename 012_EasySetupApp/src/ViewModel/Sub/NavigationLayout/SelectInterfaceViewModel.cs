/*
 * Runs the connection-type screen of the setup wizard: when the view loads it decides whether the
 * selected product is a model whose wireless connection is optional, preselects an interface and
 * refreshes the wireless label. The chosen interface drives NextViewID, and the wireless branch
 * also depends on whether the shared SetupInformationContainer already holds a WLAN wizard
 * service. Pressing Next copies the interface into that container for later screens and logs a
 * pass. The other transition button only logs a close. ViewLoadedCommand must run before
 * NextViewID is read, because until then the interface stays Undefined and so does the next view.
 */
using System.Linq;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;


namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// 通信方式選択画面のビューモデルです。
    /// </summary>
    public class SelectInterfaceViewModel : NavigationLayoutViewModelBase
    {
        #region Field

        /// <summary>
        /// Starts as Undefined, so NextViewID yields SubViewID.Undefined until ViewLoadedCommand or
        /// the view's binding assigns a real interface.
        /// </summary>
        private SearchInterfaceType selectedInterface = SearchInterfaceType.Undefined;
        /// <summary>
        /// Backing value for ShouldWifiOptionMessage; it also decides which interface is
        /// preselected on load and whether WifiFunctionDisplayName gets the optional suffix.
        /// </summary>
        private bool shouldWifiOptionMessage = false;

        private RelayCommand viewLoadedCommand;
        #endregion //Field

        #region Property

        /// <summary>
        /// 当該画面のListID。
        /// </summary>
        public override SubViewID ViewID
        {
            get { return SubViewID.SelectInterfaceView; }
        }

        /// <summary>
        /// 次画面のListID。
        /// </summary>
        /// <exception cref=" System.Collections.Generic.KeyNotFoundException">
        ///     一覧にListIDが登録されていない</exception>
        public override SubViewID NextViewID
        {
            get
            {
                // Maps the current choice to the next screen; any value other than Wireless or
                // WiredOrUSB, including the initial Undefined, gives SubViewID.Undefined.
                switch (SelectedInterface)
                {
                    case SearchInterfaceType.Wireless:
                        // With no WLAN wizard service in the container the wireless path goes to
                        // the pre-search screen first; when one is already present it skips
                        // straight to device selection.
                        if (SetupInformationContainer.WlanWizardControlService == null)
                        {
                            return SubViewID.PreDeviceSearchView;
                        }
                        else
                        {
                            return SubViewID.SelectDeviceView;
                        }

                    case SearchInterfaceType.WiredOrUSB:
                        return SubViewID.ConnectGuidanceView;
                    default:
                        return SubViewID.Undefined;
                }
            }
        }

        /// <summary>
        /// 前画面のListID。
        /// </summary>
        /// <exception cref=" System.Collections.Generic.KeyNotFoundException">
        ///     一覧にListIDが登録されていない</exception>
        public override SubViewID BackViewID
        {
            // Takes no back target of its own: it returns whatever back target the
            // PackageInformationServerView view model in the shared container reports, so it
            // depends on that entry being registered.
            get { return SubViewModelContainer.Instance.Container[SubViewID.PackageInformationServerView].BackViewID; }
        }

        /// <summary>
        /// ビュータイトル。
        /// </summary>
        public override string ViewTitleName
        {
            get { return Resources.SELECT_INTERFACE_VIEW_TITLE; }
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
        /// 無線LAN機能の名称。
        /// </summary>
        public string WifiFunctionDisplayName
        {
            get
            {
                // Builds the label from resources; for an option model the result is the wireless
                // text, a single space, then the optional-message text, otherwise the wireless
                // text alone.
                string WifiFunctionDisplayName = Resources.WIRELESS_FUNCTION;

                if (ShouldWifiOptionMessage)
                {
                    WifiFunctionDisplayName = WifiFunctionDisplayName + " " + Resources.WIRELESS_OPTIONAL_MESSAGE;
                }

                return WifiFunctionDisplayName;
            }
        }

        /// <summary>
        /// 選択されたインタフェース。
        /// </summary>
        public SearchInterfaceType SelectedInterface
        {
            get { return selectedInterface; }
            set
            {
                // Assigning the same value again raises no PropertyChanged, so bindings are
                // notified only on a real change.
                if (selectedInterface != value)
                {
                    selectedInterface = value;
                    RaisePropertyChanged(() => SelectedInterface);
                }
            }
        }

        /// <summary>
        /// インターフェースのオプション表示 true：オプション表示、false：非表示
        /// </summary>
        public bool ShouldWifiOptionMessage
        {
            get { return shouldWifiOptionMessage; }
            set
            {
                if (shouldWifiOptionMessage != value)
                {
                    shouldWifiOptionMessage = value;
                    RaisePropertyChanged(() => ShouldWifiOptionMessage);
                }
            }
        }
        /// <summary>
        /// View読込みイベント発生時実行コマンド。
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards, so the view always binds to one object.
                return viewLoadedCommand ?? ( viewLoadedCommand = new RelayCommand( () =>
                    {
                        // Evaluated on every load, so a change of selected product between visits
                        // is picked up.
                        ShouldWifiOptionMessage = IsWifiOptionModel();

                        //インターフェースのオプションの対象か
                        SelectedInterface = ShouldWifiOptionMessage ?
                        SearchInterfaceType.WiredOrUSB : SearchInterfaceType.Wireless;

                        // WifiFunctionDisplayName is computed and has no notification of its own,
                        // and the ShouldWifiOptionMessage setter does not raise it, so it is
                        // raised explicitly here after the flag is set.
                        RaisePropertyChanged(() => WifiFunctionDisplayName);
                    }) );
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
        public SelectInterfaceViewModel(SetupInformationContainer container) : base (container, NavigationStepID.ConnectToMachine)
        {
        }

        /// <summary>
        /// [中止]ﾎﾞﾀﾝ押下時の処理。
        /// </summary>
        /// <returns>
        ///     画面遷移種別。</returns>
        public async override Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // Records the close result in the log singleton; SelectedInterface is not written to
            // the container on this path.
            HWSetupLogInformation.Instance.SelectInterfaceResult = HWSetupLogInformation.ResultType.Close;

            return TransitionActionType.Normal;
        }

        /// <summary>
        /// [次へ]ﾎﾞﾀﾝ押下時の処理。
        /// </summary>
        /// <returns>
        ///     画面遷移種別。</returns>
        public async override Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // Later screens read the interface from the shared container, so it is stored here
            // only when the user proceeds.
            SetupInformationContainer.SelectedInterfaceType = SelectedInterface;
            HWSetupLogInformation.Instance.SelectInterfaceResult = HWSetupLogInformation.ResultType.Pass;

            return TransitionActionType.Normal;
        }
        /// <summary>
        /// 機種がインターフェースのオプションの対象か。
        /// </summary>
        /// <returns>true ： 対象、false ： 対象外。</returns>
        private bool IsWifiOptionModel()
        {
            // The null-conditional chain yields null when settings or the option-model information
            // is missing, and the method then returns false.
            List<string> list = ApplicationService.Instance.Settings?.WifiOptionModelInformation?.WifiOptionModelList;

            if (list != null)
            {
                // Only the first device name of the selected product is checked. The comparison
                // ignores case, so a list entry "abc-1" matches a device "ABC-1". When there is no
                // device, targetModel is null and can match only a null list entry.
                var targetModel = SetupInformationContainer.SelectedProduct?.Product?.DeviceList?.FirstOrDefault();

                // targetModel が list に含まれているか（大文字小文字を区別しない比較）
                return list.Any(e => string.Equals(e, targetModel, StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }
        #endregion Function
    }
}
