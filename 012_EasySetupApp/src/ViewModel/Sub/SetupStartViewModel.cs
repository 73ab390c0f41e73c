/*
 * Drives the wizard's first screen, where the user picks the display language. The constructor
 * fills the language list from AppLangService and preselects the default language. It then
 * subscribes to ResourceService so the title is raised again whenever resources change. Choosing
 * another entry switches the culture at once through ResourceService. Pressing Next stores the
 * chosen language ID in the shared container and logs whether it differs from the default. The
 * screen has no back target and leads to the EULA screen.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub
{
    public class SetupStartViewModel : SubViewModelBase
    {
        #region Member
        /// <summary>
        /// Remembered at initialization so that Next can log whether the user moved away from the
        /// default.
        /// </summary>
        private AppLangID defaultLangID;
        private AppLangDispObj? selectedLangDispObj;
        #endregion

        #region Constructor
        /// <summary>
        /// SetupStartViewModelクラスの新規インスタンスを初期化します
        /// </summary>
        /// <param name="container">セットアップのデータコンテナクラス</param>
        public SetupStartViewModel(SetupInformationContainer container) : base(container)
        {
            Initialize();
            // Subscribed after Initialize, so any resource change caused by preselecting the
            // default language does not reach this handler.
            ResourceService.Current.PropertyChanged += Current_PropertyChanged;
        }

        /// <summary>
        /// リソースが変更された際には表示を更新する。
        /// </summary>
        private void Current_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The title is read from Properties.Resources, so raising it makes the view fetch the
            // text again in the new culture.
            this.RaisePropertyChanged(() => this.ViewTitleName);
        }

        /// <summary>
        /// デストラクタ。
        /// </summary>
        ~SetupStartViewModel()
        {
            // Detaches the handler from ResourceService.Current when this object is finalized.
            ResourceService.Current.PropertyChanged -= Current_PropertyChanged;
        }

        #endregion

        #region Property
        public override SubViewID ViewID
        {
            get
            {
                return SubViewID.SetupStartView;
            }
        }

        public override SubViewID NextViewID
        {
            get
            {
                return SubViewID.EULAView;
            }
        }

        public override SubViewID BackViewID
        {
            get
            {
                return SubViewID.Undefined;
            }
        }

        public override string ViewTitleName
        {
            get
            {
                return Properties.Resources.SETUP_START_VIEW_TITLE;
            }
            protected set
            {
                //何もしない
            }
        }

        public override bool IsWindowCloseEnabled
        {
            get
            {
                return true;
            }
            protected set
            {
                // 何もしない
            }
        }

        public ObservableCollection<AppLangDispObj> AppLangDispObjCollection { get; } = new ObservableCollection<AppLangDispObj>();

        public AppLangDispObj? SelectedLangDispObj
        {
            get
            {
                return selectedLangDispObj;
            }
            set
            {
                // Only a real change switches culture; assigning the entry already selected does
                // nothing.
                if (selectedLangDispObj != value)
                {
                    selectedLangDispObj = value;
                    RaisePropertyChanged(() => SelectedLangDispObj);
                    ChangeCulture();
                }
            }
        }
        #endregion

        #region TransitionButtonDispObj
        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, true);

        /// <summary>
        /// 画面左下の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// 画面左下の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        #endregion

        #region Method
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            SetupInformationContainer.SelectedLangID = SelectedLangDispObj.LangID;
            // True when the chosen language differs from the one preselected at startup; a default
            // left unchanged logs false.
            bool isChangeDefaultLang = (SetupInformationContainer.SelectedLangID != defaultLangID) ? true : false;
            Core.Log.SetupLogInformation.Instance.SetIsChangeDefaultLangLog(isChangeDefaultLang);
            return TransitionActionType.Normal;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// ViewModelの初期化を行います
        /// </summary>
        private void Initialize()
        {
            // Clearing first keeps the list free of duplicates if initialization runs again.
            AppLangDispObjCollection.Clear();

            // 対象言語の情報を追加
            foreach (AppLangID langID in AppLangService.GetSupportedLangIDList())
            {
                AppLangDispObj appLangDispObj = new AppLangDispObj(langID);
                AppLangDispObjCollection.Add(appLangDispObj);
            }
            // デフォルト値を取得
            this.defaultLangID = AppLangService.GetDefaultID();
            // This goes through the setter, which switches the culture to the default. If the
            // default is not in the supported list, FirstOrDefault returns null, the setter sees
            // no change, and the culture is left as it is.
            SelectedLangDispObj = AppLangDispObjCollection.FirstOrDefault(e => e.LangID == this.defaultLangID);
        }

        /// <summary>
        /// 言語を変更する
        /// </summary>
        private void ChangeCulture()
        {
            // 言語名(en,ja等)を取得
            string langName = AppLangService.GetResourceID(SelectedLangDispObj.LangID);
            // 言語切り替え処理が存在する場合は切替
            // 言語切り替えの処理で画面表示内容が切り替わる
            ResourceService.Current.ChangeCulture(langName);
        }
        #endregion
    }
}
