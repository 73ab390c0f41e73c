/*
 * Builds the absolute paths of the tool's working folders and creates each one before returning
 * it, so callers always get a directory that exists. The paths come from the temp folder, local or
 * common application data, the desktop, or the executable's base directory. When the process runs
 * under another account, the temp and local roots are rewritten to the interactive user's profile.
 * That check compares against the name stored by GetCurrentUserName, so it has to run before those
 * getters. The cleanup methods remove extract and cache folders and ignore entries they cannot
 * delete.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;


namespace EasySetup.Core
{
    /// <summary>
    /// 絶対PATH取得
    /// </summary>
    public class DirectoryManager
    {
        /// <summary>
        /// EasySetupのスタートアップディレクトリをパスを取得.
        /// 表現方法: (SpecialFolder.UserProfile) \\Appdata\\Local\\Temp\\EasySetup
        /// </summary>
        public static string TempRootDirectoryPath
        {
            get
            {
                var tempPath = Path.Combine(Path.GetTempPath(), APP_DIRECTORY_NAME);
                // When the process account differs from the interactive user, the running profile
                // prefix in the temp path is swapped for the interactive user's profile. For
                // example, C:\Users\adminuser\AppData\Local\Temp\EasySetup becomes
                // C:\Users\loggedonuser\AppData\Local\Temp\EasySetup.
                if (!Environment.UserName.Equals(currentUserName))
                {
                    var newUserPath = ReplaceCurrentUserName();
                    tempPath = tempPath.Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), newUserPath);
                }
                Directory.CreateDirectory(tempPath);
                return tempPath;
            }
        }

        /// <summary>
        /// ローカルディレクトリのパスを取得.
        /// 表現方法: (SpecialFolder.LocalApplicationData)\\(APP_VENDOR_NAME)\\EasySetup
        /// </summary>
        public static string LocalRootDirectoryPath
        {
            get
            {
                var rawpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // This is the same rewrite as the temp root: only the user-profile part of the
                // local application data path is replaced, and the vendor and app folder names are
                // appended afterwards.
                if (!Environment.UserName.Equals(currentUserName))
                {
                    var newUserPath = ReplaceCurrentUserName();
                    rawpath = rawpath.Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), newUserPath);
                }
                var localPath = Path.Combine(rawpath, APP_VENDOR_NAME, APP_DIRECTORY_NAME);
                Directory.CreateDirectory(localPath);
                return localPath;
            }
        }
        /// <summary>
        /// 作業用デバイスアイコンの保存先.
        /// </summary>
        public static string DeviceIconCurrentDirectoryPath
        {
            get
            {
                // Unlike the download and extract working folders, this GUID folder is created
                // once per process and cached. Every caller during the run therefore shares the
                // same icon directory, which sits directly under the executable's folder.
                deviceIconCurrentDirectoryPath ??= Path.Combine(APPStartUpDirectoryPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(deviceIconCurrentDirectoryPath);
                return deviceIconCurrentDirectoryPath;
            }
        }

        /// <summary>
        /// ユーザーログの保存先.
        /// </summary>
        public static string UserLogDirectoryPath
        {
            get
            {
                // UserLog sits under TempRootDirectoryPath, so it follows the interactive-user
                // rewrite.
                var userLogDirectoryPath = Path.Combine(TempRootDirectoryPath, TMP_USER_LOG_DIRECTORY_NAME);
                Directory.CreateDirectory(userLogDirectoryPath);
                return userLogDirectoryPath;
            }
        }

        /// <summary>
        /// デバッグログの保存先.
        /// </summary>
        public static string DebugLogDirectoryPath
        {
            get
            {
                // This is a machine-wide location under common application data and is not tied to
                // either user's profile.
                var debugLogDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DEBUG_LOG_DIRECTORY_RELATIVE_PATH);
                Directory.CreateDirectory(debugLogDirectoryPath);
                return debugLogDirectoryPath;
            }
        }

        /// <summary>
        /// 強制ログ保存先の保存先.
        /// </summary>
        public static string ForcedDebugLogDirectoryPath
        {
            get
            {
                // Forced logs go to a folder named after the app on the process account's desktop;
                // no user-name rewrite is applied here.
                var debugLogDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), APP_DIRECTORY_NAME);
                Directory.CreateDirectory(debugLogDirectoryPath);
                return debugLogDirectoryPath;
            }
        }

        /// <summary>
        /// EasySetup.exe起動ディレクトリのパスを取得.
        /// </summary>
        public static string APPStartUpDirectoryPath
        {
            get
            {
                // Calling CreateDirectory on a folder that already exists does nothing, so this
                // only guarantees that the path exists.
                var appStartUpDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
                Directory.CreateDirectory(appStartUpDirectoryPath);
                return appStartUpDirectoryPath;
            }
        }

        /// <summary>
        /// EasySetup.exe起動ディレクトリの上位ルートディレクトリのパスを取得.
        /// </summary>
        public static string APPStartUpRootDirectoryPath
        {
            get
            {
                // When BaseDirectory ends with a separator, GetParent returns the base folder
                // itself, and the two Parent steps climb two levels: C:\a\b\c\ gives C:\a.
                var appStartUpRootDirectoryPath = Directory.GetParent(APPStartUpDirectoryPath).Parent.Parent.FullName;
                Directory.CreateDirectory(appStartUpRootDirectoryPath);
                return appStartUpRootDirectoryPath;
            }
        }


        /// <summary>
        /// データダウンロードの保存先.
        /// </summary>
        public static string DownloadDirectoryPath
        {
            get
            {
                // The Download folder sits beside the executable; DefaultSettingService falls back
                // to it when no custom download path is set.
                var downloadDirectoryPath = Path.Combine(APPStartUpDirectoryPath, DOWNLOAD_DIRECTORY_NAME);
                Directory.CreateDirectory(downloadDirectoryPath);
                return downloadDirectoryPath;
            }
        }

        /// <summary>
        /// データ解凍先.
        /// </summary>
        public static string ExtractDirectoryPath
        {
            get
            {
                var extractDirectoryPath = Path.Combine(APPStartUpDirectoryPath, EXTRACT_DIRECTORY_NAME);
                Directory.CreateDirectory(extractDirectoryPath);
                return extractDirectoryPath;
            }
        }

        /// <summary>
        /// v1データ解凍先.
        /// </summary>
        public static string ExtractForV1DirectoryPath
        {
            get
            {
                // The v1 extract folder is Extract under the root two levels above the executable,
                // not the Extract folder beside it.
                var extractDirectoryPath = Path.Combine(APPStartUpRootDirectoryPath, EXTRACT_DIRECTORY_NAME);
                Directory.CreateDirectory(extractDirectoryPath);
                return extractDirectoryPath;
            }
        }

        /// <summary>
        /// 作業用データダウンロードの保存先.
        /// </summary>
        public static string DownloadCurrentDirectoryPath
        {
            get
            {
                // Each access creates a new GUID subfolder, so callers must keep the returned
                // string; reading the property twice creates two different folders.
                var downloadCurrentDirectoryPath = Path.Combine(DownloadDirectoryPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(downloadCurrentDirectoryPath);
                return downloadCurrentDirectoryPath;
            }
        }

        /// <summary>
        /// 作業用データ解凍先.
        /// </summary>
        public static string ExtractCurrentDirectoryPath
        {
            get
            {
                // Each access creates a new GUID folder, as DownloadCurrentDirectoryPath does, but
                // under the Extract folder.
                var extractCurrentDirectoryPath = Path.Combine(ExtractDirectoryPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(extractCurrentDirectoryPath);
                return extractCurrentDirectoryPath;
            }
        }


        /// <summary>
        /// Reads the interactive console user from WMI Win32_ComputerSystem.UserName and stores it
        /// in currentUserName for the root-path getters. When the tool runs elevated under another
        /// account, this name differs from Environment.UserName.
        /// </summary>
        public static void GetCurrentUserName() 
        {
            var user = Environment.UserName;
            try
            {
                //获取当前用户名（可能是父用户名）
                var ms = new ManagementScope("\\\\.\\root\\cimv2");
                var query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                var searcher = new ManagementObjectSearcher(ms, query);
                
                // Only the first returned object is read; the loop exits after one pass.
                foreach (ManagementObject obj in searcher.Get())
                {
                    user = obj["UserName"]?.ToString();
                    break;
                }
                
                // A null or empty WMI value falls back to the running user name.
                if (string.IsNullOrEmpty(user))
                {
                    user = Environment.UserName;
                }
                if (!string.IsNullOrEmpty(user))
                {
                    //预定有域用户和工作组用户
                    //域用户：域名\\用户名
                    //工作组用户：工作组\\用户名
                    user = user.Substring(user.IndexOf('\\') + 1);
                }
            }catch  
            {
                // Any exception from the WMI query falls back to the process account name.
                user = Environment.UserName;
            }
            currentUserName = user;
        }

        //在管理员账户下执行EasySetup时，使用Environmentt.GetFolderPath不能取得申请者的路径（即泛用级路径）
        //因此将上述路径的用户名替换为申请者用户名
        private static string ReplaceCurrentUserName() 
        {
            var userpath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Splits the profile path on the directory separator and replaces only the third
            // segment, so C:\Users\adminuser becomes C:\Users\loggedonuser. A path with fewer than
            // three segments, or whose third segment is not the running user name, is returned
            // unchanged.
            var parts = userpath.Split(Path.DirectorySeparatorChar);
            //Userpath應該有三項以上。例如：[C:][Users][user]
            if (parts.Length > 2)
            {
                var NewUserPath = userpath;
                //檢查第三項是否為執行中的使用者名稱
                if (parts[2].Equals(Environment.UserName))
                {
                    parts[2] = currentUserName;
                    NewUserPath = string.Join(Path.DirectorySeparatorChar.ToString(), parts);
                }
                return NewUserPath;
            }
            else
            {
                return userpath;
            }
        }

        /// <summary>
        /// Extractフォルダ下のディレクトリを全て削除
        /// </summary>
        public static void CleanV1ExtractDirectory()
        {
            // Only the subfolder whose full path equals ExtractForV1DirectoryPath, compared
            // case-insensitively, is deleted; other folders under the root are left alone.
            foreach (var directory in Directory.EnumerateDirectories(APPStartUpRootDirectoryPath))
            {
                if (string.Equals(directory, ExtractForV1DirectoryPath, StringComparison.OrdinalIgnoreCase))
                {
                    DeleteRecursive(directory);
                }
            }
        }

        //v2.5.1.0の結果、WebView2連携のデータキャッシュが蓄積することに対して、LocalRootDirectoryPath配下に蓄積したデータを削除
        public static void CleanEBWebView()
        {
            // Deletes every subfolder of the local root; files that sit directly in the root are
            // kept.
            foreach (var directory in Directory.EnumerateDirectories(LocalRootDirectoryPath))
            {
                DeleteRecursive(directory);
            }
        }

        /// <summary>
        /// Files are first set to Normal attributes so read-only files can be deleted. Subfolders
        /// are then handled recursively, and only after that is the folder itself removed
        /// non-recursively. If any file could not be deleted, the final Delete fails, the failure
        /// is swallowed, and a partial tree is left behind.
        /// </summary>
        private static void DeleteRecursive(string directoryPath)
        {
            if (!Directory.Exists(directoryPath)) return;

            foreach (var file in Directory.EnumerateFiles(directoryPath))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch
                {
                    // アクセス不能ファイルは無視
                }
            }

            foreach (var subDir in Directory.EnumerateDirectories(directoryPath))
            {
                DeleteRecursive(subDir);
            }

            try
            {
                Directory.Delete(directoryPath, false);
            }
            catch
            {
                // 無視
            }
        }

        private static readonly string APP_DIRECTORY_NAME = "EasySetup";
        private static readonly string TMP_USER_LOG_DIRECTORY_NAME = "UserLog";
        private const string DOWNLOAD_DIRECTORY_NAME = "Download";
        private const string EXTRACT_DIRECTORY_NAME = "Extract";
        private static readonly string DEBUG_LOG_DIRECTORY_RELATIVE_PATH = "Fabrikam\\FkLog\\EasySetup";
        private static readonly string APP_VENDOR_NAME = "Fabrikam";
        /// <summary>
        /// Stays empty until GetCurrentUserName runs; the temp and local root getters compare
        /// Environment.UserName against it.
        /// </summary>
        private static string currentUserName = string.Empty;
        /// <summary>
        /// Holds the cached path for DeviceIconCurrentDirectoryPath and stays null until the first
        /// access.
        /// </summary>
        private static string deviceIconCurrentDirectoryPath;

    }
}
