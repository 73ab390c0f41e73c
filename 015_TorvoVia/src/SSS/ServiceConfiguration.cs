using System;

namespace TorvoVia.SSS
{
    /// <summary>
    /// 外部通信の設定
    /// </summary>
    public class ServiceConfiguration
    {
        #region SSS Strings

        /// <summary>SSS接続環境（開発機）</summary>
        private const string CAP_CLIENT_HOST_DEV = "https://sss-api.dev.example";
        /// <summary>SSSのAPI利用時に付与する認証キー（開発機）</summary>
        private const string CAP_CLIENT_KEY_DEV = "YOUR_TEST_CLIENT_KEY";

        /// <summary>SSS接続環境（本番環境）</summary>
        private const string CAP_CLIENT_HOST_PROD = "https://sss-api.example";
        /// <summary>SSSのAPI利用時に付与する認証キー（本番環境）</summary>
        private const string CAP_CLIENT_KEY_PROD = "YOUR_PROD_CLIENT_KEY";

        /// <summary>SSS接続環境（本番評価機）</summary>
        private const string CAP_CLIENT_HOST_QAS = "https://sss-api.qas.example";
        /// <summary>SSSのAPI利用時に付与する認証キー（本番評価機）</summary>
        private const string CAP_CLIENT_KEY_QAS = "YOUR_TEST_CLIENT_KEY";

        /// <summary>SSSのAPI利用時に付与するクライアント名</summary>
        public const string ClientName = "YOUR_CLIENT_NAME";

        /// <summary>
        /// Rewrites each request URL before it is sent, so that the caller's server setting can
        /// point the fixed hosts at another server; by default the URL is kept.
        /// </summary>
        public static Func<string, string> UrlOverwrite { get; set; } = url => url;

        /// <summary>
        /// SSSへのアクセスURLを取得
        /// </summary>
        /// <returns></returns>
        public static string GetClientUrl(Config config)
        {
            // Any Config value without a case falls back to production. A newly added enum member
            // therefore reaches the production host until a case is added for it.
            switch (config)
            {
                case Config.Prod:
                    return CAP_CLIENT_HOST_PROD;
                case Config.Dev:
                    return CAP_CLIENT_HOST_DEV;
                case Config.Qas:
                    return CAP_CLIENT_HOST_QAS;
                default:
                    return CAP_CLIENT_HOST_PROD;
            }
        }

        /// <summary>
        /// SSSのAPI利用時の認証キーを取得
        /// </summary>
        /// <returns></returns>
        public static string GetClientKey(Config config)
        {
            // This has the same fallback as GetClientUrl. Keep both switches in step so a host is
            // always paired with its own environment's key.
            switch (config)
            {
                case Config.Prod:
                    return CAP_CLIENT_KEY_PROD;
                case Config.Dev:
                    return CAP_CLIENT_KEY_DEV;
                case Config.Qas:
                    return CAP_CLIENT_KEY_QAS;
                default:
                    return CAP_CLIENT_KEY_PROD;
            }
        }

        #endregion
    }
}
