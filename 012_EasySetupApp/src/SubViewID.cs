namespace EasySetup.App
{
    /// <summary>
    /// Identifies each screen shown inside a wizard step; Undefined is the default of an unset
    /// field.
    /// </summary>
    public enum SubViewID
    {
        Undefined,                                  //未定義（初期値・未設定）
        SetupStartView,                             //開始前ガイダンス画面
        EULAView,                                   //EULA画面
        /// <summary>
        /// This screen and PackageInformationServerView are marked in the comments as needing care
        /// because they are inside a user control.
        /// </summary>
        ModelInformationServerView,                 //機種情報取得サーバ通信失敗画面（UC内なので扱い注意）
        SelectModelView,                            //機種選択画面
        PackageInformationServerView,               //パッケージ情報取得サーバ通信失敗画面（UC内なので扱い注意）
        SelectInterfaceView,                        //接続方法選択画面
        PreDeviceSearchView,                        //装置検出事前案内画面
        ConnectGuidanceView,                        //装置検出画面
        SelectDeviceView,                           //装置選択画面
        SetAdminPasswordView,                       //管理者パスワード設定画面
        InitialSetupGuidanceView,                   //初期設定ガイダンス画面
        SelectSoftwareView,                         //ソフトウェア選択画面
        DownloadAndInstallView,                     //ダウンロードとインストール画面
        SetupCompleteView,                          //完了画面
        SelectDownloadDirectoryView,                //ダウンロードディレクトリ選択画面
        DownloadView,                               //ダウンロード画面
        BenefitView,                                //サービスの特典案内画面
        BOCBOLLinkView,                             //BOC連携画面
        /// <summary>
        /// The comment marks this view as retired; ZALDENOLoginWebView is listed as the login screen.
        /// </summary>
        ZALDENOLoginView,                               //BOL名寄せログイン画面（廃止）
        RedirectView,                               //装置からの遷移先画面
        PreZALDENOLginView,                             //BOLログイン案内画面
        BplusEnrollView,                            //3Plinkのご案内画面
        BPlusBOCBOLLinkView,                        //3Plink画面
        BpssApiCallView,                            //BpssApiCall実行画面
        BpssApiResultView,                          //BpssApiCall結果画面
        SupplyBenefitView,                          //ボノノ特典提供画面
        ZALDENOLoginWebView,                            //BOL名寄せログイン画面
        OneBenefitPageView,                         //One特典表示画面
        /// <summary>
        /// The ForBplusOnly, ForEcoproOnly and ForServiceOffer entries are variants of their base
        /// views.
        /// </summary>
        BOCBOLLinkViewForBplusOnly,                 //BOC連携画面（BplusのみのDL禁止時Ver）
        BOCBOLLinkViewForEcoproOnly,                //BOC連携画面（EcoproのみのDL禁止時Ver）
        RedirectViewForServiceOffer,                //装置からの遷移先画面（ServiceOfferフラグ用Ver）
        BpssApiCallViewForServiceOffer,             //BpssApiCall実行画面（ServiceOfferフラグ用Ver）
        BpssApiResultViewForServiceOffer,           //BpssApiCall結果画面（ServiceOfferフラグ用Ver）
    }
}
