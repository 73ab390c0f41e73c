using System.IO;

namespace TorvoVia.Service
{
    /// <summary>
    /// ファイルデータのアクセスサービス
    /// </summary>
    public class DataStoreService : IDataStoreService
    {
        /// <summary>ベンダー名</summary>
        private const string VendorName = "ExampleVendor";
        /// <summary>アプリケーション名</summary>
        private const string AppName = "ZALDENO";
        /// <summary>アカウント情報用フォルダ</summary>
        private const string AccountInfoName = "Account";

        /// <summary>
        /// ユーザー 共有アプリケーション 設定・ユーザーデータ保存フォルダのパス取得
        /// </summary>
        private static string UserApplicationDataPath
        {
            // The path is recomputed on every access as the current user's ApplicationData folder
            // + ExampleVendor + ZALDENO.
            get
            {
                var rootPath = GetUserApplicationDataRootPath();
                return Path.Combine(Path.Combine(rootPath, VendorName), AppName);
            }
        }

        /// <summary>
        /// ユーザー 共有アプリケーション 設定・ユーザーデータ保存フォルダのパス取得
        /// </summary>
        /// <returns>保存フォルダのパス</returns>
        private static string GetUserApplicationDataRootPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// ディレクトリパスからDirectoryInfoを取得
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <param name="createIfNotExists">フォルダが存在しないとき、作るかどうか</param>
        /// <returns>DirectoryInfo</returns>
        private static DirectoryInfo GetDirectory(string path, bool createIfNotExists = true)
        {
            // DirectoryInfo.Create also creates any missing parent folders.
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                // With createIfNotExists false, a missing folder gives null. Every caller in this
                // class passes the default true.
                if (createIfNotExists == false) return null;
                dir.Create();
            }
            return dir;
        }

        /// <summary>
        /// ユーザー 共有アプリケーション 設定・ユーザーデータ保存ディレクトリを取得
        /// </summary>
        /// <returns>アプリケーション用フォルダ</returns>
        public DirectoryInfo GetUserApplicationDataDirectory()
        {
            return GetDirectory(UserApplicationDataPath);
        }

        /// <summary>
        /// アカウント情報格納フォルダを取得
        /// </summary>
        /// <returns>BOLアカウント情報格納フォルダ</returns>
        public DirectoryInfo GetZaldenoAccountInfoDirectory()
        {
            // The Account folder is created on demand, so the returned directory always exists.
            return GetDirectory(ZaldenoAccountInfoDirectoryPath);
        }

        /// <summary>
        /// 格納先のディレクトリパスを取得
        /// </summary>
        /// <returns>アカウント情報格納フォルダのパス</returns>
        private static string ZaldenoAccountInfoDirectoryPath => Path.Combine(UserApplicationDataPath, AccountInfoName);
    }
}
