using EasySetup.Core.DeviceSearching;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace EasySetup.Core.Log
{
    /// <summary>
    /// bplusサービスセットアップ情報
    /// </summary>
    public class BplusServiceSetupLogInformation
    {
        /// <summary>
        /// セットアップステップ
        /// </summary>
        public enum LogSetupStep
        {
            /// <summary>
            /// 初期値(取得不可時の値)
            /// </summary>
            UnDefined = 0,

            /// <summary>
            /// ZALDENO
            /// </summary>
            PreZaldeno = 1,

            /// <summary>
            /// bplusサービス
            /// </summary>
            Bplus = 2,

            /// <summary>
            /// サプライサービス
            /// </summary>
            SupplyService = 3
        }

        /// <summary>
        /// bplusサービス種別
        /// </summary>
        public enum ServiceType
        {
            /// <summary>
            /// bplusサービス：接続(直接プリント)徹底活用
            /// </summary>
            Bplus = 0,

            /// <summary>
            /// bplusサービス：接続(コピー)徹底活用
            /// </summary>
            ConnectAdvanced = 1,

            /// <summary>
            /// bplusサービス：サプライサービス
            /// </summary>
            SupplyService = 2,

            /// <summary>
            /// bplusサービス：プリンター壊れてませんか通知
            /// </summary>
            Notification = 3,

            /// <summary>
            /// bplusサービス：アプリチャージ
            /// </summary>
            ChargeService = 4,

            /// <summary>
            /// bplusサービス：消耗品コールセンター
            /// </summary>
            BuySupplies = 5,

            /// <summary>
            /// 判別不可
            /// </summary>
            Unknown = 6
        }

        /// <summary>
        /// 特典タイプの情報
        /// </summary>
        public enum BenefitType
        {
            /// <summary>
            /// 判別不可
            /// </summary>
            UnDefined = 0,

            /// <summary>
            /// 個別の特典を選択
            /// </summary>
            Single = 1,

            /// <summary>
            /// bplusサービス全部実行を選択
            /// </summary>
            Multiple = 2
        }

        /// <summary>
        /// スキップ情報
        /// </summary>
        public enum LoginResultType
        {
            /// <summary>
            /// グレー文字（活用ガイドからの遷移時のbplusログイン）時にスキップ
            /// </summary>
            NoEvent = 0,

            /// <summary>
            /// BOL画面の利用申し込みチェック：スキップ
            /// </summary>
            Skip = 1,

            /// <summary>
            /// HPログイン画面（Enroll時）に進まなかった
            /// </summary>
            Error = 2,

            /// <summary>
            /// Enroll処理正常終了
            /// </summary>
            Passed = 3,
        }

        /// <summary>
        /// 処理結果情報
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// 初期値(イベント発生なし)
            /// </summary>
            NoEvent = 0,

            /// <summary>
            /// チェックなし・キャンセル
            /// </summary>
            Cancel = 1,

            /// <summary>
            /// 正常終了
            /// </summary>
            Passed = 2,

            /// <summary>
            /// 申し込み済
            /// </summary>
            AlreadyDoneBefore = 3,

            /// <summary>
            /// 申し込み済(別経路から遷移？)
            /// </summary>
            AlreadyDoneByOtherWay = 4,

            /// <summary>
            /// 他のサービスを選択
            /// </summary>
            OtherServiceSelected = 5,
        }

        /// <summary>
        /// アクセスログ項目
        /// </summary>
        public enum ServiceLogDataType
        {
            /// <summary>
            /// ログバージョン
            /// </summary>
            ServiceLogVersion = 0,

            /// <summary>
            /// サービス種別
            /// </summary>
            ServiceType = 1,

            /// <summary>
            /// 起動経路
            /// </summary>
            Route = 2,

            /// <summary>
            /// ダッシュボード表示状態
            /// </summary>
            LoginStatus = 3,

            /// <summary>
            /// Enroll処理結果
            /// </summary>
            Enroll = 4,

            /// <summary>
            /// ファームアップ処理結果
            /// </summary>
            FirmUpdate = 5,

            /// <summary>
            /// BOLログイン処理
            /// </summary>
            ZALDENOLogin = 6,

            /// <summary>
            /// BOC転送設定承認
            /// </summary>
            BocApproval = 7,

            /// <summary>
            /// BOC転送設定登録
            /// </summary>
            BocRegistration = 8,

            /// <summary>
            /// BOC・BOL連携
            /// </summary>
            BOCBOLLink = 9,

            /// <summary>
            /// CAEnroll情報送信
            /// </summary>
            CAEnroll = 10,

            /// <summary>
            /// BPSS-APIプリセットコード送信
            /// </summary>
            BPSSAPI = 11,

            /// <summary>
            /// ダッシュボード遷移
            /// </summary>
            DashBoard = 12,
        }

        /// <summary>
        /// アカウント作成ログ項目
        /// </summary>
        public enum LoginDataType
        {
            /// <summary>
            /// ログバージョン
            /// </summary>
            ServiceLogVersion = 0,

            /// <summary>
            /// サービス種別
            /// </summary>
            ServiceType = 1,

            /// <summary>
            /// 起動経路
            /// </summary>
            Route = 2,

            /// <summary>
            /// HPアカウントログイン状態
            /// </summary>
            LoginStatus = 3,

            /// <summary>
            /// ログイン処理結果
            /// </summary>
            LoginResult = 4,
        }

        /// <summary>
        /// ログイン状態
        /// </summary>
        public enum LoginStatusType
        {
            /// <summary>
            /// 有効なToken_infoが無い
            /// </summary>
            NotToken = 0,

            /// <summary>
            /// 有効なサーバーへの疎通を確認できていない
            /// </summary>
            UnknownAvailability = 1,

            /// <summary>
            /// 有効なサーバーへの疎通が確認できた、トークン情報が2つ以上が存在している、トークンの整合性が不整合
            /// </summary>
            InvalidToken = 2,

            /// <summary>
            /// トークン情報は1つで有り、疎通がとれた
            /// </summary>
            ValidToken = 3,
        }

        /// <summary>
        /// サービスステータス
        /// </summary>
        public enum ServiceStatusType
        {
            /// <summary>
            /// ライセンス取得できず
            /// </summary>
            NotEnrolled = 0,

            /// <summary>
            /// ライセンス取得済
            /// </summary>
            Enrolled = 1,
        }

        /// <summary>
        /// サービス情報データ
        /// </summary>
        public enum ServiceInfoDataType
        {
            /// <summary>
            /// ログバージョン
            /// </summary>
            ServiceLogVersion = 0,

            /// <summary>
            /// サービス種別
            /// </summary>
            ServiceType = 1,

            /// <summary>
            /// 起動経路
            /// </summary>
            Route = 2,

            /// <summary>
            /// HPアカウントログイン状態
            /// </summary>
            LoginStatus = 3,

            /// <summary>
            /// 特典種別
            /// </summary>
            BenefitType = 4,
        }

        /// <summary>
        /// bplusサービスボタン押下有無文字列
        /// </summary>
        public Dictionary<ServiceType, char> ServiceTypeWithLogValue = new Dictionary<ServiceType, char>
        {
            {ServiceType.Bplus,'B'},
            {ServiceType.ConnectAdvanced,'C'},
            {ServiceType.SupplyService,'S'},
            {ServiceType.Notification,'N'},
            {ServiceType.ChargeService,'A'},
            {ServiceType.BuySupplies,'W'},
            {ServiceType.Unknown,'X'}
        };

        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        private static BplusServiceSetupLogInformation instance;

        /// <summary>
        /// フィードバック用ID
        /// </summary>
        private string eventID;

        /// <summary>
        /// シングルトンインスタンス 取得
        /// </summary>
        public static BplusServiceSetupLogInformation Instance
        {
            get
            {
                // The first access starts at the PreZaldeno step.
                return instance ?? (instance = new BplusServiceSetupLogInformation(LogSetupStep.PreZaldeno));
            }
        }

        /// <summary>
        /// ダッシュボード表示状態 設定・取得
        /// </summary>
        public static LoginStatusType LoginStatus { get; set; }

        /// <summary>
        /// サービスステータス 設定・取得
        /// </summary>
        public static ServiceStatusType ServiceStatus { get; set; }

        /// <summary>
        /// サービス種別 設定・取得
        /// </summary>
        public ServiceType ServiceTypeResult { get; set; } = ServiceType.Unknown;

        /// <summary>
        /// bplusサービス選択処理結果 設定・取得
        /// </summary>
        public ResultType BenefitPageResult { get; set; }

        /// <summary>
        /// bplusサービス選択画面表示時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch BenefitPageDisplayTime { get; set; }

        /// <summary>
        /// ファームウェア確認処理結果 設定・取得
        /// </summary>
        public ResultType FirmUpdateResult { get; set; }

        /// <summary>
        /// ファームウェア確認画面表示時間 取得
        /// </summary>
        public ServiceSetupLogWatch FirmUpdateDisplayTime { get; private set; }

        /// <summary>
        /// BOLログイン処理結果 設定・取得
        /// </summary>
        public ResultType ZaldenoLoginResult { get; set; }

        /// <summary>
        /// BOLログイン画面表示時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch ZaldenoLoginPageDisplayTime { get; set; }

        /// <summary>
        /// BOC転送設定承認処理結果 設定・取得
        /// </summary>
        public ResultType BocApprovalResult { get; set; }

        /// <summary>
        /// BOC転送設定承認画面表示 設定・取得
        /// </summary>
        public ServiceSetupLogWatch BocApprovalDisplayTime { get; set; }

        /// <summary>
        /// BOC転送設定登録処理結果 設定・取得
        /// </summary>
        public ResultType BocRegistrationResult { get; set; }

        /// <summary>
        /// BOC転送設定登録画面表示時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch BocRegistrationDisplayTime { get; set; }

        /// <summary>
        /// BOC・BOL連携処理結果 設定・取得
        /// </summary>
        public ResultType BocZaldenoLinkResult { get; set; }

        /// <summary>
        /// BOC・BOL連携画面表示時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch BocZaldenoLinkDisplayTime { get; set; }

        /// <summary>
        /// BPSS-API処理結果 設定・取得
        /// </summary>
        public ResultType BPSSAPIResult { get; set; }

        /// <summary>
        /// CA申込処理結果 設定・取得
        /// </summary>
        public ResultType CAEnrollResult { get; set; }

        /// <summary>
        /// 特典種別 設定・取得
        /// </summary>
        public BenefitType BenefitTypeResult { get; set; }

        /// <summary>
        /// CA申込画面表示時間 設定
        /// </summary>
        public ServiceSetupLogWatch CAEnrollDisplayTime { get; set; }

        /// <summary>
        /// BPSS-API送信画面表示時間 設定
        /// </summary>
        public ServiceSetupLogWatch BPSSAPIDisplayTime { get; set; }

        /// <summary>
        /// 活用ガイド遷移 設定・取得
        /// </summary>
        public ResultType RedirectPageResult { get; set; }

        /// <summary>
        /// 活用ガイド遷移画面表示時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch RedirectPageDisplayTime { get; set; }

        /// <summary>
        /// bplusサービス選択画面 読込時間 設定・取得
        /// </summary>
        public ServiceSetupLogWatch BenefitPageLoadingTime { get; set; }

        /// <summary>
        /// HPアカウントログイン状態 設定・取得
        /// </summary>
        public LoginStatusType LoginStatusForServiceInfo { get; set; }

        /// <summary>
        /// HPアカウント作成結果 設定・取得
        /// </summary>
        public LoginResultType AccountLoginResult { get; set; }

        /// <summary>
        /// セットアップステップログ
        /// </summary>
        public LogSetupStep SetupStepLog { get; set; }

        /// <summary>
        /// ログ種別の区切り文字
        /// </summary>
        private char routeChar = 'I';

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="setupStep">セットアップステップ</param>
        private BplusServiceSetupLogInformation(LogSetupStep setupStep)
        {
            SetupStepLog = setupStep;
            // One eventID ties together every log written from this instance. Each reset creates a
            // new one.
            eventID = System.Guid.NewGuid().ToString();
            // Starts as Single, not UnDefined, so the service-info log reports Single unless it is
            // changed.
            BenefitTypeResult = BenefitType.Single;
            BenefitPageDisplayTime = new ServiceSetupLogWatch();
            ZaldenoLoginPageDisplayTime = new ServiceSetupLogWatch();
            BocApprovalDisplayTime = new ServiceSetupLogWatch();
            BocRegistrationDisplayTime = new ServiceSetupLogWatch();
            BocZaldenoLinkDisplayTime = new ServiceSetupLogWatch();
            RedirectPageDisplayTime = new ServiceSetupLogWatch();
            CAEnrollDisplayTime = new ServiceSetupLogWatch();
            BPSSAPIDisplayTime = new ServiceSetupLogWatch();
            BenefitPageLoadingTime = new ServiceSetupLogWatch();
            // FirmUpdateDisplayTime can only be set here. The other timers have public setters,
            // and a null assigned to any of them makes CreateDisplayTimeLog throw
            // NullReferenceException.
            FirmUpdateDisplayTime = new ServiceSetupLogWatch();
        }

        /// <summary>
        /// セットアップステップ開始時の処理
        /// </summary>
        /// <param name="setupStep">セットアップステップ</param>
        public void OnSetupStepStart(LogSetupStep setupStep)
        {
            var accountLoginResult = instance.AccountLoginResult;
            // Replaces the shared instance with a new object. It has a new eventID, new timers,
            // default results and BenefitTypeResult Single. Only AccountLoginResult is carried
            // over. A caller holding the old object must read Instance again, or its later
            // settings land on the discarded object.
            instance = new BplusServiceSetupLogInformation(setupStep);
            instance.AccountLoginResult = accountLoginResult;
        }

        /// <summary>
        /// セットアップ完了時の処理
        /// </summary>
        public async Task OnSetupCompleted(FoundDeviceInfo deviceInfo = null, string displayName = null)
        {
            // Only the Bplus and SupplyService steps produce a log. PreZaldeno and UnDefined return
            // without writing or resetting.
            if (this.SetupStepLog == LogSetupStep.Bplus || this.SetupStepLog == LogSetupStep.SupplyService)
            {
                // Without a device nothing is written and Clear is not called, so the collected
                // results stay on the instance.
                if (deviceInfo == null)
                {
                    DebugLog.WriteLog($"Write Bplus(Type:{this.SetupStepLog.ToString()}) Failed: DeviceInfo " , DebugLog.LogTypeCritical);
                    return;
                }
                await WriteBplusServiceLog(deviceInfo, displayName);
            }
        }

        /// <summary>
        /// bplusサービスログ出力処理
        /// </summary>
        /// <param name="deviceInfo"> deviceInfo</param>
        /// <param name="displayName"> displayName</param>
        public async Task WriteBplusServiceLog(FoundDeviceInfo deviceInfo, string displayName)
        {
            // Page loading time is only sent for the Bplus step. SupplyService passes an empty
            // string in that slot.
            string pageLoadingTimeLog = this.SetupStepLog == LogSetupStep.Bplus ? CreatePageLoadingTimeLog() : string.Empty;

            // All strings are built before the await. Clear runs only after the write completes.
            // If the write throws, the state is kept.
            await UserLog.WriteBplusServiceSetupLog(
                CreateServiceFunnelLog(),
                CreateServiceTimeLog(),
                CreateServiceStatusLog(),
                pageLoadingTimeLog,
                CreateServiceInfo(),
                eventID,
                deviceInfo,
                displayName);

            Clear();
        }

        /// <summary>
        /// bplusアカウント作成ログ出力処理
        /// </summary>
        public async Task WriteAccountLoginLog(string modelname = null)
        {
            await UserLog.WriteAccountLoginSetupLog(CreateAccountLoginLog(), eventID, modelname);
            Clear();
        }

        /// <summary>
        /// ページ表示時間ログ情報 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        public string CreatePageLoadingTimeLog()
        {
            return CreateDisplayTimeLog(BenefitPageLoadingTime);
        }

        /// <summary>
        /// アカウント作成ログ情報 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        public string CreateAccountLoginLog()
        {
            var sb = new StringBuilder();

            foreach (LoginDataType loginData in System.Enum.GetValues((typeof(LoginDataType))))
            {
                sb.Append("-");
            }

            // bplusサービス固定（I入力） bplusサービス以外は固定してよいかわからない
            sb[(int)LoginDataType.ServiceLogVersion] = '1';
            // The ServiceType and Route positions both get routeChar ('I').
            sb[(int)LoginDataType.ServiceType] = routeChar;

            sb[(int)LoginDataType.Route] = routeChar;

            // LoginStatus is static, so it survives Clear and OnSetupStepStart.
            // LoginStatusForServiceInfo, by contrast, is reset with each new instance.
            sb[(int)LoginDataType.LoginStatus] = UserLog.ConvertIntToChar((int)LoginStatus);
            // For example, with ValidToken (3) and Passed (3), the 5-character result is "1II"
            // followed by ConvertIntToChar(3) twice.
            sb[(int)LoginDataType.LoginResult] = UserLog.ConvertIntToChar((int)AccountLoginResult);

            return sb.ToString();
        }

        /// <summary>
        /// サービスステータスログ情報 作成
        /// </summary>
        /// <returns></returns>
        public string CreateServiceStatusLog()
        {
            // ServiceStatus is static as well, so this single character is unaffected by resets.
            return UserLog.ConvertIntToChar((int)ServiceStatus).ToString();
        }

        /// <summary>
        /// アクセスログ情報 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        private string CreateServiceFunnelLog()
        {
            var sb = new StringBuilder();

            foreach (ServiceLogDataType log in System.Enum.GetValues((typeof(ServiceLogDataType))))
            {
                sb.Append("-");
            }

            // The funnel string has 13 characters with a fixed version '2'. Positions 1 to 3 are
            // always '0', and the Enroll position holds BenefitPageResult.
            sb[(int)ServiceLogDataType.ServiceLogVersion] = '2';
            sb[(int)ServiceLogDataType.ServiceType] = '0';
            sb[(int)ServiceLogDataType.Route] = '0';
            sb[(int)ServiceLogDataType.LoginStatus] = '0';
            sb[(int)ServiceLogDataType.Enroll] = UserLog.ConvertIntToChar((int)BenefitPageResult);
            sb[(int)ServiceLogDataType.FirmUpdate] = UserLog.ConvertIntToChar((int)FirmUpdateResult);
            sb[(int)ServiceLogDataType.ZALDENOLogin] = UserLog.ConvertIntToChar((int)ZaldenoLoginResult);
            sb[(int)ServiceLogDataType.BocApproval] = UserLog.ConvertIntToChar((int)BocApprovalResult);
            sb[(int)ServiceLogDataType.BocRegistration] = UserLog.ConvertIntToChar((int)BocRegistrationResult);
            sb[(int)ServiceLogDataType.BOCBOLLink] = UserLog.ConvertIntToChar((int)BocZaldenoLinkResult);
            sb[(int)ServiceLogDataType.CAEnroll] = UserLog.ConvertIntToChar((int)CAEnrollResult);
            sb[(int)ServiceLogDataType.BPSSAPI] = UserLog.ConvertIntToChar((int)BPSSAPIResult);
            sb[(int)ServiceLogDataType.DashBoard] = UserLog.ConvertIntToChar((int)RedirectPageResult);

            return sb.ToString();
        }

        /// <summary>
        /// タイム情報ログ 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        private string CreateServiceTimeLog()
        {
            // This string is hyphen-delimited, not fixed-width, because the times can have 1 to 3
            // digits. The first four fields mirror the funnel log, followed by nine times in
            // funnel order. Example: benefit page 12 and all others 0 gives
            // "2-0-0-0-12-0-0-0-0-0-0-0-0", which is 13 fields.
            string timeLog = "2" + "-0"
                + "-0"
                + "-0" + "-"
                + CreateDisplayTimeLog(BenefitPageDisplayTime) + "-"
                + CreateDisplayTimeLog(FirmUpdateDisplayTime) + "-"
                + CreateDisplayTimeLog(ZaldenoLoginPageDisplayTime) + "-"
                + CreateDisplayTimeLog(BocApprovalDisplayTime) + "-"
                + CreateDisplayTimeLog(BocRegistrationDisplayTime) + "-"
                + CreateDisplayTimeLog(BocZaldenoLinkDisplayTime) + "-"
                + CreateDisplayTimeLog(CAEnrollDisplayTime) + "-"
                + CreateDisplayTimeLog(BPSSAPIDisplayTime) + "-"
                + CreateDisplayTimeLog(RedirectPageDisplayTime);

            return timeLog;
        }

        /// <summary>
        /// サービス情報ログ情報 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        private string CreateServiceInfo()
        {
            var sb = new StringBuilder();

            foreach (ServiceInfoDataType log in System.Enum.GetValues((typeof(ServiceInfoDataType))))
            {
                sb.Append("-");
            }

            sb[(int)ServiceInfoDataType.ServiceLogVersion] = '1';
            // The table covers all seven ServiceType members, and the default Unknown maps to 'X'.
            // A value outside the table throws KeyNotFoundException.
            sb[(int)ServiceInfoDataType.ServiceType] = ServiceTypeWithLogValue[ServiceTypeResult];
            sb[(int)ServiceInfoDataType.Route] = routeChar;
            sb[(int)ServiceInfoDataType.LoginStatus] = UserLog.ConvertIntToChar((int)LoginStatusForServiceInfo);
            sb[(int)ServiceInfoDataType.BenefitType] = UserLog.ConvertIntToChar((int)BenefitTypeResult);

            return sb.ToString();
        }

        /// <summary>
        /// 滞在時間ログ情報 作成
        /// </summary>
        /// <returns>ログ文字列</returns>
        private string CreateDisplayTimeLog(ServiceSetupLogWatch setupLogWatch)
        {
            // Caps each time at 999 so a field never exceeds three digits. For example, 1500 is
            // logged as "999", and 999 or less is logged as is.
            if (setupLogWatch.Time > 999)
            {
                return "999";
            }

            return setupLogWatch.Time.ToString();
        }

        /// <summary>
        /// 全問入力時の初期化処理
        /// </summary>
        private void Clear()
        {
            // Same reset as OnSetupStepStart, but it keeps this object's SetupStepLog. The next
            // write from Instance gets a new eventID, and anything still set on this object
            // afterwards is lost.
            var accountLoginResult = instance.AccountLoginResult;
            instance = new BplusServiceSetupLogInformation(SetupStepLog);
            instance.AccountLoginResult = accountLoginResult;
        }

        /// <summary>
        /// BOC/BOL連携済み時の処理
        /// </summary>
        public void SetBocZaldenoAlreadyLink()
        {
            // Marks all three BOC steps as already done. A later assignment to any of them
            // overwrites this.
            BocApprovalResult = ResultType.AlreadyDoneBefore;
            BocRegistrationResult = ResultType.AlreadyDoneBefore;
            BocZaldenoLinkResult = ResultType.AlreadyDoneBefore;
        }

        /// <summary>
        /// BOLログイン処理がスキップされかの判定
        /// </summary>
        /// <param name="isSuccess">ログインの成否</param>
        public void SetZaldenoLoginCompleted(bool isSuccess)
        {
            // When another service was selected, ZaldenoLoginResult is left as it is.
            if (BenefitPageResult == ResultType.OtherServiceSelected)
            {
                //ログを記録しない。
                return;
            }

            if (isSuccess)
            {
                // A successful login with a valid or unverified token counts as already done. With
                // no token or an invalid token it counts as Passed. This reads the static
                // LoginStatus.
                if (LoginStatus == LoginStatusType.ValidToken || LoginStatus == LoginStatusType.UnknownAvailability)
                {
                    ZaldenoLoginResult = ResultType.AlreadyDoneBefore;
                }
                else
                {
                    ZaldenoLoginResult = ResultType.Passed;
                }
            }
            else
            {
                ZaldenoLoginResult = ResultType.Cancel;
            }
        }
    }
}
