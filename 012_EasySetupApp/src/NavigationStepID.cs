namespace EasySetup.App
{
    /// <summary>
    /// Steps of the setup wizard; Undefined is the default value of an unset field.
    /// </summary>
    public enum NavigationStepID
    {
        /// <summary>
        /// 未定義
        /// </summary>
        /// <remarks>初期値・未設定</remarks>
        Undefined,

        /// <summary>
        /// 機種選択
        /// </summary>
        /// <remarks>Model Selection</remarks>
        SelectModel,

        /// <summary>
        /// オンラインサービス
        /// </summary>
        /// <remarks>Online service</remarks>
        RendatixOnline,

        /// <summary>
        /// 装置接続
        /// </summary>
        /// <remarks>Memberless machine connection</remarks>
        ConnectToMachine,

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <remarks>Initial Settings</remarks>
        InitialSetup,

        /// <summary>
        /// 対象ソフトの選択
        /// </summary>
        /// <remarks>Select the target software</remarks>
        SelectSoftware,

        /// <summary>
        /// ソフトのインストール
        /// </summary>
        /// <remarks>Software Installation</remarks>
        SoftwareInstall,

        /// <summary>
        /// ソフトだけ入れたいcaseの場合、サービスのoffer画面に進む
        /// </summary>
        /// <remarks>If you want to install the software only, go to the service offer screen</remarks>
        ServiceOffer,

        /// <summary>
        /// アカウント作成
        /// </summary>
        /// <remarks>Account Creation</remarks>
        CreateAccount,

        /// <summary>
        /// サービス加入
        /// </summary>
        /// <remarks>Subscription</remarks>
        Subscription,

        /// <summary>
        /// ウィザード完了
        /// </summary>
        /// <remarks>Completion of Wizard</remarks>
        SetupCompleted,
    }
}
