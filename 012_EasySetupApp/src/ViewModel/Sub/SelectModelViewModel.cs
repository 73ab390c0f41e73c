/*
 * Drives the model-selection screen of the setup wizard. It lists every product from the
 * container's product info and filters that list as the user types. On view load the list is
 * rebuilt, a default keyword may be applied, a timer starts, and the step results in the hardware
 * setup log are reset to Error. Typed text goes through InputKeyword, which validates it, caps its
 * length, and refreshes each item's status and the view filter. Picking an item sets the keyword
 * and enables Next only for an exact name match. Next stores the product in the shared container
 * and logs the elapsed time.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.Log;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Data;
using static EasySetup.Core.Log.HWSetupLogInformation;

namespace EasySetup.App.ViewModel.Sub
{
    public class SelectModelViewModel : SubViewModelBase
    {
        #region ConstantInformation
        /// <summary>
        /// This is the minimum keyword length, counted after whitespace is removed, before the
        /// dropdown may open; "A B" counts as 2.
        /// </summary>
        private const int NUMBER_OF_CHARACTERS_TO_DISPLAY_MODELLIST = 2;
        #endregion

        #region Member
        /// <summary>
        /// Started on each view load and read in OnRTrans3ButtonClickCommand to log how long the
        /// selection took.
        /// </summary>
        private Stopwatch? stopwatch;
        private string? inputKeyword;
        private bool shouldDisplayModelList;
        private ModelInfoDispObj? selectedModelInfo;
        /// <summary>
        /// Holds one item per product per country plus a trailing support-site item; the view
        /// source below wraps it for filtering.
        /// </summary>
        private readonly ObservableCollection<ModelInfoDispObj> modelInfoDispObjCollection = new ObservableCollection<ModelInfoDispObj>();
        private readonly CollectionViewSource modelInfoCollectionViewSource = new CollectionViewSource();
        #endregion

        #region Constructor
        /// <summary>
        /// SelectProductViewModelクラスの新規インスタンスを初期化します
        /// </summary>
        /// <param name="container">セットアップのデータコンテナクラス</param>
        public SelectModelViewModel(SetupInformationContainer container) : base(container)
        {
            Initialized();
        }
        #endregion

        #region Command
        /// <summary>
        /// Gets the ViewLoaded command.
        /// </summary>
        private RelayCommand? viewLoadedCommand;
        /// <summary>
        /// Gets the ViewLoaded command.
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand
                    ?? (viewLoadedCommand = new RelayCommand(
                    () =>
                    {
                        // Rebuilding replaces the items from any earlier visit before a default
                        // keyword is applied to them.
                        UpdateModelInfoDispObjCollection();
                        string? keyword = DefaultSettingService.Instance.ModelKeyword;
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            // This goes through the setter, so a value with disallowed characters
                            // is ignored. If it equals the keyword already held, the setter does
                            // nothing, and the rebuilt items get no UpdateStatus call here.
                            InputKeyword = keyword;
                        }
                        stopwatch = new Stopwatch();
                        stopwatch.Start();
                        // Every listed step result is reset to Error on load. This screen later
                        // sets its own result to Back or Pass in the Back and Next handlers.
                        HWSetupLogInformation.Instance.SelectModelResult = ResultType.Error;
                        HWSetupLogInformation.Instance.SelectInterfaceResult = ResultType.Error;
                        HWSetupLogInformation.Instance.ConnectGuidanceResult = ResultType.Error;
                        HWSetupLogInformation.Instance.PreDeviceSearchResult = ResultType.Error;
                        HWSetupLogInformation.Instance.SelectDeviceResult = ResultType.Error;
                        HWSetupLogInformation.Instance.SetAdminPasswordResult = ResultType.Error;
                        HWSetupLogInformation.Instance.InitialSetupGuidanceResult = ResultType.Error;
                        HWSetupLogInformation.Instance.SelectSoftwareResult = ResultType.Error;
                        HWSetupLogInformation.Instance.DownloadAndInstallResult = ResultType.Error;
                    }));
            }
        }

        /// <summary>
        /// Gets the SelectModel command.
        /// </summary>
        private RelayCommand<ModelInfoDispObj>? selectModelCommand;
        /// <summary>
        /// Gets the SelectModel command.
        /// </summary>
        public RelayCommand<ModelInfoDispObj> SelectModelCommand
        {
            get
            {
                return selectModelCommand
                    ?? (selectModelCommand = new RelayCommand<ModelInfoDispObj>(
                    async o =>
                    {
                        // The support-site item is built with no product, so it must be tested
                        // before ProductExpand is read.
                        if (o.IsSupportSiteLinkItem)
                        {
                            //SupportCenterのLinkItemを選択した場合は入力したテキストとリストに表示されているデバイス等の情報をClearする
                            InputKeyword = string.Empty;
                            // If the keyword was not already empty, the setter call above has
                            // cleared the filter, hidden the list and removed the icon. These
                            // lines make sure Next is off and nothing is selected before the site
                            // opens.
                            RTrans3Button.IsEnabled = false;
                            ShouldDisplayModelList = false;
                            SelectedModelInfo = null;
                            OpenSupportWebSiteService.Instance.OpenWebSite();
                        }
                        else
                        {
                            // The setter disables Next and clears SelectedModelInfo, so the lines
                            // after it must run afterwards to restore them. If the name holds a
                            // character outside the allowed set, the old keyword stays and the
                            // match below compares against it.
                            InputKeyword = o.ProductExpand.Product.Name;
                            // Next is enabled only when some real product's name equals the
                            // keyword ignoring case; for example, keyword "abc" matches product
                            // "ABC".
                            RTrans3Button.IsEnabled = modelInfoDispObjCollection.Any(e => !e.IsSupportSiteLinkItem && string.Equals(e.ProductExpand.Product.Name, InputKeyword, System.StringComparison.OrdinalIgnoreCase));
                            ShouldDisplayModelList = false;
                            SelectedModelInfo = o;
                            // Awaited last, after the selection is stored, so the icon update
                            // receives the chosen model.
                            await SetupInformationContainer.DeviceIconDispObj.UpdateIcon(SelectedModelInfo);
                        }
                    }));
            }
        }
        #endregion

        #region Property
        public override SubViewID ViewID
        {
            get
            {
                return SubViewID.SelectModelView;
            }
        }

        public override SubViewID NextViewID
        {
            get
            {
                // デバイス名にマッチするパッケージ情報がない、または、ビジネス向け管理者クラウドからパッケージ情報を取得できない場合は、PackageInformationServer画面へ遷移する。
                if (SetupInformationContainer.DownloadListRequestResult == null
                    || string.IsNullOrEmpty(SetupInformationContainer.zaldeNoToken))
                {
                    return SubViewID.PackageInformationServerView;
                }
                // With both the download list and the token present, the package-information
                // screen is skipped and its own next target is used.
                return SubViewModelContainer.Instance.Container[SubViewID.PackageInformationServerView].NextViewID;
            }
        }

        public override SubViewID BackViewID
        {
            get
            {
                // Back leads wherever the model-information screen's Back leads, so both screens
                // share one back target.
                return SubViewModelContainer.Instance.Container[SubViewID.ModelInformationServerView].BackViewID;
            }
        }

        public override string ViewTitleName
        {
            get
            {
                return Properties.Resources.SELECT_MODEL_VIEW_TITLE;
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
        
        public string? InputKeyword
        {
            get
            {
                return inputKeyword;
            }
            set
            {
                // Rejects values with disallowed characters and ignores repeats; the equality test
                // uses the value before truncation.
                if (inputKeyword != value && IsAvaiableInputText(value))
                {
                    // Caps the keyword at 100 characters, so a 120-character paste keeps its first
                    // 100; null stays null.
                    inputKeyword = ( value?.Length > 100 ) ? value.Substring( 0, 100 ) : value;
                    RaisePropertyChanged(() => InputKeyword);
                    // Any text change cancels an earlier pick: Next is disabled and the selection
                    // is cleared until a list item is chosen again.
                    RTrans3Button.IsEnabled = false;
                    // This must run after the field is set, because OnUpdateKeyword reads
                    // InputKeyword for item status, the filter and list visibility.
                    OnUpdateKeyword();
                    SelectedModelInfo = null;
                    if(string.IsNullOrEmpty( InputKeyword ) )
                    {
                        // An empty keyword also removes the device icon shown for the previous
                        // model.
                        SetupInformationContainer.DeviceIconDispObj.DeviceIconImagePath = null;
                    }

                }
            }
        }

        public bool ShouldDisplayModelList
        {
            get
            {
                return shouldDisplayModelList;
            }
            set
            {
                if (shouldDisplayModelList != value)
                {
                    shouldDisplayModelList = value;
                    RaisePropertyChanged(() => ShouldDisplayModelList);
                }
            }
        }

        public ModelInfoDispObj? SelectedModelInfo
        {
            get
            {
                return selectedModelInfo;
            }
            set
            {
                if (selectedModelInfo != value)
                {
                    selectedModelInfo = value;
                    RaisePropertyChanged(() => SelectedModelInfo);
                }
            }
        }

        public ICollectionView ModelInfoCollectionView
        {
            get
            {
                return modelInfoCollectionViewSource.View;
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
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Back, true, true);

        /// <summary>
        /// 画面右上の遷移ボタンの表示情報を取得します
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, false);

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

        public override async Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // Records that the user left this step backwards; navigation itself proceeds as
            // normal.
            HWSetupLogInformation.Instance.SelectModelResult = ResultType.Back;
            return TransitionActionType.Normal;
        }

        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // 選択したモデルが異なる場合はダウンロードリストを無効にする
            if((SetupInformationContainer.SelectedProduct != null) && (SetupInformationContainer.SelectedProduct.Equals(SelectedModelInfo.ProductExpand) == false))
            {
                // Clearing DownloadListRequestResult also makes NextViewID return
                // PackageInformationServerView for the new product.
                SetupInformationContainer.DownloadListRequestResult = null;
                SetupInformationContainer.WlanWizardControlService = null;
                SetupInformationContainer.ServiceInfoManager.ClearCapabilities();
            }

            if ((SetupInformationContainer.SelectedProduct == null) ||
                (SetupInformationContainer.SelectedProduct.Equals(SelectedModelInfo.ProductExpand) == false))
            {
                // Time is logged only for a first or changed selection, and only once per load
                // because the stopwatch stops here. Math.Round rounds halves to even, so 12.5 s
                // logs 12 and 13.5 s logs 14.
                if (stopwatch != null && stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                    double elapsedTime = stopwatch.Elapsed.TotalSeconds;
                    Core.Log.SetupLogInformation.Instance.SelectModelTime = (int)Math.Round(elapsedTime);
                }
            }
            else
            {
                // Reselecting the same product stops the timer without logging a new time.
                stopwatch.Stop();
            }       
            // Stored after the comparisons above, which need the previously selected product.
            SetupInformationContainer.SelectedProduct = SelectedModelInfo.ProductExpand;
            HWSetupLogInformation.Instance.SelectModelResult = ResultType.Pass;
            return TransitionActionType.Normal;
        }

        private bool IsAvaiableInputText(string value)
        {
            // Matches any character outside letters, digits, hyphen, parentheses, slash, space and
            // plus. "ABC-12" passes, "ABC_12" fails, and an empty string passes.
            var unusableCharRegex = new Regex("[^-a-zA-Z0-9()/ +]");
            return !unusableCharRegex.IsMatch(value);
        }

        #region プライベートメソッド

        /// <summary>
        /// ViewModelの初期化を行います
        /// </summary>
        private void Initialized()
        {
            // The view is built over this collection, so later Clear and Add calls show through
            // ModelInfoCollectionView without reassigning the source.
            modelInfoCollectionViewSource.Source = modelInfoDispObjCollection;
        }

        /// <summary>
        /// 取得した機種情報からModelInfo情報のコレクションを作成します
        /// </summary>
        private void UpdateModelInfoDispObjCollection()
        {
            modelInfoDispObjCollection.Clear();

            // 各国毎
            foreach (ProductInfoCountry pic in SetupInformationContainer.ProductInfo.ProductInfoCountries)
            {
                // 各製品毎
                foreach (Product p in pic.ProductList)
                {
                    // Names are rewritten in place on the Product objects, so each view load
                    // passes the already-replaced names through the replacement again.
                    p.Name = XMLSupportService.ReplaceSpecialCharacters(p.Name);
                    // A product listed under two countries yields two separate items, each with
                    // that country's base and manual URLs.
                    ModelInfoDispObj modelInfoDispObj = new ModelInfoDispObj(new ProductExpand(p, pic.BaseURL, pic.ManualURL), false);
                    modelInfoDispObjCollection.Add(modelInfoDispObj);
                }
            }

            // サポートセンターの URLを案内する最下行、最後尾に固定して表示する。
            modelInfoDispObjCollection.Add(new ModelInfoDispObj(null, true));
        }

        /// <summary>
        /// 入力されたキーワードを更新する。
        /// </summary>
        private void OnUpdateKeyword()
        {
            foreach (ModelInfoDispObj modelInfo in modelInfoDispObjCollection)
            {
                // Statuses are updated before the filter is assigned, so the view sees current
                // ShouldDisplayed values when it re-evaluates.
                modelInfo.UpdateStatus(InputKeyword);
            }

            if (string.IsNullOrEmpty(InputKeyword))
            {
                // With no keyword there is no filter, and every item, including the support-site
                // item, is shown.
                ModelInfoCollectionView.Filter = null;
            }
            else
            {
                ModelInfoCollectionView.Filter = obj => ShouldShowModelInfo(obj);
            }

            // A null keyword matches only the discard arm, so it hides the list just as whitespace
            // does. Otherwise whitespace is stripped, and with 2 or more characters left the list
            // opens only if the filtered view has any item. For example, "A" hides the list, while
            // "A 1" checks the view.
            ShouldDisplayModelList = InputKeyword switch
            {
                string keyword when string.IsNullOrWhiteSpace(keyword) => false,
                string keyword when Regex.Replace(keyword, @"\s", "")?.Length >= NUMBER_OF_CHARACTERS_TO_DISPLAY_MODELLIST => modelInfoCollectionViewSource.View.Cast<object>().Count() > 0,
                _ => false
            };
        }

        /// <summary>
        /// 見せてもよいかどうか
        /// </summary>
        /// <param name="obj">確認するオブジェクト</param>
        /// <returns>判定結果(true: 見せてよい/false: 隠す)</returns>
        private bool ShouldShowModelInfo(object obj)
        {
            ModelInfoDispObj info = obj as ModelInfoDispObj;

            // Any object that is not a ModelInfoDispObj is hidden.
            return ((info != null) && (info.ShouldDisplayed == true));
        }

        #endregion

        #endregion
    }

}
