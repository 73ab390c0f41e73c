/*
 * Stores one access token per Windows user in a file under the application data folder. The file
 * is encrypted with DPAPI for the current user, plus entropy built from a network adapter's
 * physical address. Save, load and delete all wait on one static semaphore, so they run one at a
 * time across every instance in the process. Failures become return values: false for save and
 * delete, null for load.
 */
using TorvoVia.Service;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO
{
    /// <summary>
    /// アカウントサーバー（ZALDENO）のアカウント情報に関するサービス
    /// </summary>
    public class ZaldenoAccountService : IZaldenoAccountService
    {
        #region 1+1懸案対応 他処理向け BOLアカウント暗復号処理実装

        /// <summary>排他制御用</summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// BOLアカウント情報を保存
        /// </summary>
        /// <param name="tokenInfo"></param>
        /// <returns></returns>
        public async Task<bool> SaveZaldenoAccountInfo(TokenInfo tokenInfo)
        {
            // 排他制御
            await Semaphore.WaitAsync().ConfigureAwait(false);

            // FileMode.Create replaces any existing file, so only the latest token is kept. Only
            // AccessToken is written; other TokenInfo members are not saved.
            try
            {
                // 暗号化
                var data = Encrypt(tokenInfo.AccessToken);
                using (var fs = new FileStream(GetZaldenoAccountInfoFilePath(), FileMode.Create))
                {
                    // 暗号化したBols情報を保存
                    fs.Write(data, 0, data.Length);
                }
                return true;
            }
            catch
            {
                // Any failure, including a null token or failed encryption, returns false, and the
                // semaphore is still released in finally.
                return false;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// BOLアカウント情報を読み込む
        /// </summary>
        /// <returns>BOL認証情報</returns>
        public async Task<TokenInfo> LoadZaldenoAccountInfo()
        {
            // 排他制御
            await Semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                //BOLアカウント情報のファイルは存在チェック
                if (!ZaldenoAccountInfoFileExists())
                    return null;

                // The whole file is read into a buffer sized by its length and decrypted back to
                // the token string.
                using (var fs = new FileStream(GetZaldenoAccountInfoFilePath(), FileMode.Open))
                {
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    var decrypted = Decrypt(bytes);
                    // The returned TokenInfo carries only AccessToken, matching what Save wrote.
                    return new TokenInfo()
                    {
                        AccessToken = decrypted,
                    };
                }
            }
            catch
            {    // ファイルを開くことができない時エラーは失せに起因するものなので、nullに
                // Decryption failures also land here. A different user or a changed first adapter
                // address alters the DPAPI key or entropy, so a previously saved token cannot be
                // read and load returns null.
                return null;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// BOLアカウント情報を削除
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteZaldenoAccountInfo()
        {
            // 排他制御
            await Semaphore.WaitAsync().ConfigureAwait(false);

            // A missing file returns false before any delete, so false means either nothing to
            // delete or a failed deletion.
            try
            {
                //BOLアカウント情報のファイルは存在チェック
                if (!ZaldenoAccountInfoFileExists())
                    return false;

                //ファイルを削除
                File.Delete(GetZaldenoAccountInfoFilePath());
                return true;
            }
            catch
            {  // 指定したファイルが実際に存在するかどうかに関係なく、削除行為が失敗した場合　ここに入る
                return false;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// BOLのアカウント情報を保存するファイルが存在するかどうか確認
        /// </summary>
        /// <returns>BOL認証情報のファイルが存在するかどうか</returns>
        private static bool ZaldenoAccountInfoFileExists()
        {
            return File.Exists(GetZaldenoAccountInfoFilePath());
        }

        /// <summary>
        /// BOLのアカウント情報を保存するファイルのパスを取得
        /// </summary>
        /// <returns>BOL認証情報を保存するファイルのパス</returns>
        private static string GetZaldenoAccountInfoFilePath()
        {
            var dataStoreService = new DataStoreService();
            // Resolving the path creates the Account folder if it is missing, so even a load or an
            // existence check can create directories.
            return Path.Combine(dataStoreService.GetZaldenoAccountInfoDirectory().FullName, ZaldenoAccountInfoFilename);
        }

        /// <summary>BOLアカウント情報を格納ファイル名</summary>
        private const string ZaldenoAccountInfoFilename = "cs.dat";

        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="str">暗号化の対象文字列</param>
        /// <returns>暗号化したデータ</returns>
        private static byte[] Encrypt(string str)
        {
            // The adapter-based code is passed as DPAPI optional entropy. The same code must be
            // produced at decrypt time, or Unprotect throws.
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(str), Encoding.UTF8.GetBytes(GetCode()), DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// 複合化
        /// </summary>
        /// <param name="bytes">複合化の対象データ</param>
        /// <returns>複合化した文字列</returns>
        private static string Decrypt(byte[] bytes)
        {
            var decrypted = ProtectedData.Unprotect(bytes, Encoding.UTF8.GetBytes(GetCode()), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }

        /// <summary>
        /// 暗号化/復号化認証コード
        /// </summary>
        /// <returns>認証コード</returns>
        private static string GetCode()
        {
            //マックアドレス＋"TorvoVia"
            return GetMacAddress() + "TorvoVia";
        }

        /// <summary>
        /// マックアドレスを取得
        /// </summary>
        /// <returns>マックアドレスの文字列</returns>
        private static string GetMacAddress()
        {

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                // Picks the first Ethernet or Wi-Fi adapter in enumeration order, whether or not
                // it is up, and returns its address as hex digits without separators.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    return adapter.GetPhysicalAddress().ToString();
                }
            }

            // Without such an adapter a fixed string is used, so the entropy becomes constant.
            return "TorvoViaPart";
        }
        #endregion
    }
}
