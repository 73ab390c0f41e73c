using System.Text;
using System.Threading.Tasks;

namespace EasySetup.Core.Log
{
    /// <summary>
    /// ハードウェアセットアップのログ
    /// </summary>
    public class HWSetupLogInformation
    {
        /// <summary>
        /// 処理結果コード
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// 初期値(イベント発生なし)
            /// </summary>
            NoEvent = 0,

            /// <summary>
            /// 次のページに進む
            /// </summary>
            Pass = 1,

            /// <summary>
            /// セットアップ終了
            /// </summary>
            Close = 2,

            /// <summary>
            /// 前の画面に戻る
            /// </summary>
            Back = 3,

            /// <summary>
            /// エラー発生
            /// </summary>
            Error = 4,
        }

        /// <summary>
        /// ログ情報項目
        /// </summary>
        public enum SetupLogDataType
        {
            /// <summary>
            /// ログバージョン
            /// </summary>
            ServiceLogVersion = 0,

            /// <summary>
            /// 予備値
            /// </summary>
            ReservedValue1 = 1,

            /// <summary>
            /// 予備値
            /// </summary>
            ReservedValue2 = 2,

            /// <summary>
            /// 予備値
            /// </summary>
            ReservedValue3 = 3,

            /// <summary>
            /// 機種選択処理結果
            /// </summary>
            SelectMode = 4,

            /// <summary>
            /// インターフェース選択処理結果
            /// </summary>
            SelectInterface = 5,

            /// <summary>
            /// 接続ガイダンス処理結果
            /// </summary>
            ConnectGuidance = 6,

            /// <summary>
            /// 検索前ガイダンス処理結果
            /// </summary>
            PreDeviceSearch = 7,

            /// <summary>
            /// 機器選択処理結果
            /// </summary>
            SelectDevice = 8,

            /// <summary>
            /// 管理者パスワード設定処理結果
            /// </summary>
            SetAdminPassword = 9,

            /// <summary>
            /// 初期設定ガイダンス処理結果
            /// </summary>
            InitialSetupGuidance = 10,

            /// <summary>
            /// ソフトウェア選択処理結果
            /// </summary>
            SelectSoftware = 11,

            /// <summary>
            /// ダウンロード・インストール結果
            /// </summary>
            DownloadAndInstall = 12,
        }

        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        private static HWSetupLogInformation instance;

        /// <summary>
        /// HWSetupログ項目バージョン
        /// </summary>
        private const int HWSetuplogVersion = 1;

        /// <summary>
        /// シングルトンインスタンス 取得
        /// </summary>
        public static HWSetupLogInformation Instance
        {
            get
            {
                // The first access creates the instance, and this class never replaces it. Results
                // set by earlier pages therefore stay in place until the process ends, and every
                // page writes to this one object.
                return instance ?? (instance = new HWSetupLogInformation());
            }
        }


        /// <summary>
        /// 機種選択処理結果 設定・取得
        /// </summary>
        public ResultType SelectModelResult { get; set; }

        /// <summary>
        /// インターフェース選択処理結果 設定・取得
        /// </summary>
        public ResultType SelectInterfaceResult { get; set; }

        /// <summary>
        /// 接続ガイダンス処理結果 設定・取得
        /// </summary>

        public ResultType ConnectGuidanceResult { get; set; }

        /// <summary>
        /// 機器選択処理結果 設定・取得
        /// </summary>
        public ResultType SelectDeviceResult { get; set; }

        /// <summary>
        /// 検索前ガイダンス処理結果 設定・取得
        /// </summary>
        public ResultType PreDeviceSearchResult { get; set; }

        /// <summary>
        /// 管理者パスワード設定処理結果 設定・取得
        /// </summary>
        public ResultType SetAdminPasswordResult { get; set; }

        /// <summary>
        /// 初期設定ガイダンス処理結果 設定・取得
        /// </summary>
        public ResultType InitialSetupGuidanceResult { get; set; }

        /// <summary>
        /// ソフトウェア選択処理結果 設定・取得
        /// </summary>
        public ResultType SelectSoftwareResult { get; set; }

        /// <summary>
        /// ダウンロード・インストール結果 設定・取得
        /// </summary>
        public ResultType DownloadAndInstallResult { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        private HWSetupLogInformation()
        {

        }

        /// <summary>
        /// ハードウェアセットアップログ出力処理
        /// </summary>
        /// <param name="modelName">ダウンロード対象ソフトウェアをもつモデル名</param>
        /// <param name="deviceName">セットアップ機器</param>
        public async Task WriteSetupLog(string modelName, string deviceName)
        {
            // The log string is built from the current property values before the await, so later
            // changes do not affect this write. The properties are not reset afterwards.
            await UserLog.WriteHWSetupSetupLog(
                CreateSetupLog(),
                modelName,
                deviceName);
        }

        /// <summary>
        /// ログ情報文字列 作成
        /// </summary>
        /// <returns></returns>
        private string CreateSetupLog()
        {
            var sb = new StringBuilder();

            // Adds one '-' placeholder per SetupLogDataType member, giving 13 characters. Each
            // member's integer value is its character position, so the members must stay numbered
            // 0..N-1 without gaps. A value at or past the length makes the indexer below throw
            // ArgumentOutOfRangeException.
            foreach (SetupLogDataType log in System.Enum.GetValues((typeof(SetupLogDataType))))
            {
                sb.Append("-");
            }

            // Position 0 carries HWSetuplogVersion so readers can tell which layout the string
            // uses. A new SetupLogDataType member also gets a placeholder; it stays '-' unless a
            // line below fills it.
            sb[(int)SetupLogDataType.ServiceLogVersion] = UserLog.ConvertIntToChar(HWSetuplogVersion);
            // The reserved positions 1 to 3 are always '0'.
            sb[(int)SetupLogDataType.ReservedValue1] = '0';
            sb[(int)SetupLogDataType.ReservedValue2] = '0';
            sb[(int)SetupLogDataType.ReservedValue3] = '0';
            // Each step result takes one character at its enum position. A step that never ran
            // keeps the default NoEvent (0). For example, DownloadAndInstallResult is always the
            // last character, at index 12.
            sb[(int)SetupLogDataType.SelectMode] = UserLog.ConvertIntToChar((int)SelectModelResult);
            sb[(int)SetupLogDataType.SelectInterface] = UserLog.ConvertIntToChar((int)SelectInterfaceResult);
            sb[(int)SetupLogDataType.ConnectGuidance] = UserLog.ConvertIntToChar((int)ConnectGuidanceResult);
            sb[(int)SetupLogDataType.PreDeviceSearch] = UserLog.ConvertIntToChar((int)PreDeviceSearchResult);
            sb[(int)SetupLogDataType.SelectDevice] = UserLog.ConvertIntToChar((int)SelectDeviceResult);
            sb[(int)SetupLogDataType.SetAdminPassword] = UserLog.ConvertIntToChar((int)SetAdminPasswordResult);
            sb[(int)SetupLogDataType.InitialSetupGuidance] = UserLog.ConvertIntToChar((int)InitialSetupGuidanceResult);
            sb[(int)SetupLogDataType.SelectSoftware] = UserLog.ConvertIntToChar((int)SelectSoftwareResult);
            sb[(int)SetupLogDataType.DownloadAndInstall] = UserLog.ConvertIntToChar((int)DownloadAndInstallResult);
            
            return sb.ToString();
        }
    }
}
