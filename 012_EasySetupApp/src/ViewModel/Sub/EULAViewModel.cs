/*
 * Runs the license agreement step. When the view is shown it loads default consent flags, and the
 * license checkbox decides whether the Next button is enabled. On Next it records the
 * information-sending consent in the container and sets up user logging with it. The page that
 * follows is picked at navigation time from what the setup container already knows about the
 * product. When product information exists, it borrows the next step of the model selection or
 * model lookup view, which passes over that view.
 */
using EasySetup.App.Presentation;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.Log;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub
{
    public class EULAViewModel : SubViewModelBase
    {
        #region フィールド
        /// <summary>
        /// Backs the license checkbox; each change is mirrored into the Next button's enabled
        /// state.
        /// </summary>
        private bool isLicenseAgreed;
        /// <summary>
        /// Consent to send information, copied into the container and handed to UserLog when Next
        /// is pressed.
        /// </summary>
        private bool isSendInfomationAgreed;

        private RelayCommand viewLoadedCommand;
        private RelayCommand ossLinkCommand;
        #endregion

        #region プロパティ

        /// <summary>
        /// このViewのID
        /// </summary>
        public override SubViewID ViewID { get => SubViewID.EULAView; }

        /// <summary>
        /// 遷移先のビューID
        /// </summary>
        public override SubViewID NextViewID
        {
            get
            {
                // No product information yet, so the next step is the view that looks the model up
                // on the server.
                if (SetupInformationContainer.ProductInfo == null)
                {
                    return SubViewID.ModelInformationServerView;
                }
                else
                {
                    // With product information, navigation goes to whatever follows the model
                    // selection view (when the specified product was found) or the model lookup
                    // view, passing over that view; both must already be registered in
                    // SubViewModelContainer.
                    if (SetupInformationContainer.SpecifyProductFound)
                    {
                        return SubViewModelContainer.Instance.Container[SubViewID.SelectModelView].NextViewID;
                    }
                    else
                    {
                        return SubViewModelContainer.Instance.Container[SubViewID.ModelInformationServerView].NextViewID;
                    }
                }
            }
        }

        /// <summary>
        /// 遷移元のビューID
        /// </summary>
        public override SubViewID BackViewID { get => SubViewID.SetupStartView; }

        /// <summary>
        /// ビューの表題
        /// </summary>
        public override string ViewTitleName
        {
            get => Properties.Resources.EULA_VIEW_TITLE;
            protected set { }
        }

        /// <summary>
        /// ウィンドウを閉じるボタンの有効
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            get => true;
            protected set { }
        }

        /// <summary>
        ///  ユーザーライセンスに同意しているかどうか
        /// </summary>
        public bool IsLicenseAgreed
        {
            get
            {
                return isLicenseAgreed;
            }
            set
            {
                if (isLicenseAgreed != value)
                {
                    isLicenseAgreed = value;
                    RaisePropertyChanged(() => IsLicenseAgreed);
                    // The button is updated only on a real change, so its constructed enabled
                    // state stands until the value first changes.
                    RTrans3Button.IsEnabled = isLicenseAgreed;
                }
            }
        }

        /// <summary>
        /// 情報取得に同意しているかどうか
        /// </summary>
        public bool IsSendInfomationAgreed
        {
            get
            {
                return isSendInfomationAgreed;
            }
            set
            {
                if (isSendInfomationAgreed != value)
                {
                    isSendInfomationAgreed = value;
                    RaisePropertyChanged(() => IsSendInfomationAgreed);
                }
            }
        }

        /// <summary>
        /// 画面ロード時のコマンド
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(() =>
            {
                // Each load resets both checkboxes to the stored defaults, replacing choices made
                // on an earlier visit to this view.
                IsLicenseAgreed = DefaultSettingService.Instance.LicenseAgreeded;
                IsSendInfomationAgreed = DefaultSettingService.Instance.SendInfomationAgreed;
            }));
        }

        /// <summary>
        /// OSSリンク押下時のコマンド
        /// </summary>
        public RelayCommand OssLinkCommand
        {
            get => ossLinkCommand ?? (ossLinkCommand = new RelayCommand(() =>
            {
                // A new dialog service is created for each click.
                var service = new OSSLicenseDialogService();
                service.Show();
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
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Back, true, true);

        /// <summary>
        /// 右のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, false);

        /// <summary>
        /// 左のボタンの状態を取得します。
        /// </summary>
        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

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
        public EULAViewModel(SetupInformationContainer container) : base(container)
        {
        }

        /// <summary>
        /// 右のボタンが押下された時に実行されるコマンドです。<see cref="TransitionButtonDispObj.TransitionButtonType.Next"/>や<see cref="TransitionButtonDispObj.TransitionButtonType.Close"/>等で使用します。
        /// </summary>
        /// <returns>処理結果</returns>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // The method contains no await, so it completes synchronously; the consent is stored
            // in the container before logging is set up.
            SetupInformationContainer.SendInformationAgreed = IsSendInfomationAgreed;
            // The development log server flag falls back to false when the settings, debug
            // information or server information is missing.
            UserLog.Initialize(ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.UseDevelopmentLogServer ?? false, IsSendInfomationAgreed);
            return TransitionActionType.Normal;
        }
        #endregion
    }
}
