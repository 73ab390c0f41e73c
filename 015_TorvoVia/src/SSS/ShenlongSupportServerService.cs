/*
 * Queries the SSS getCap endpoint for a device model, country and language, deserializes the JSON
 * reply, and derives narrower answers from it. GetServiceCapabilityResponseAsync is the single
 * network entry point. The login URL lookup and the obsolete registration, URL and icon methods
 * each call it anew, so every call costs a full request and nothing is cached. Failures travel as
 * ResultCode values: the derived methods pass a non-Supported code and its exception through
 * unchanged. They use NotSupported when the wanted capability entry is absent.
 */
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System;
using Service = TorvoVia.Service;
using System.Net;
using System.IO;

namespace TorvoVia.SSS
{
    /// <summary>
    /// SSS (Shenlong Support Server)へのアクセスを行う
    /// </summary>
    public class ShenlongSupportServerService : IShenlongSupportServerService
    {
        /// <summary>
        /// Selects the host and client key from ServiceConfiguration; the default is Prod.
        /// </summary>
        private readonly Config _config;
        public ShenlongSupportServerService(Config config = Config.Prod)
        {
            _config = config;
        }

        /// <summary>
        /// ServiceCapabilityResponseを取得します（使用するものはISSUEk3G032-234）
        /// </summary>
        /// <param name="modelName">機器のモデル名</param>
        /// <param name="countryName">国</param>
        /// <param name="lang">「en」、「ja」など</param>
        /// <returns>ServiceCapabilityResponse</returns>
        public async Task<ServiceResult<ServiceCapabilityResponse>> GetServiceCapabilityResponseAsync(string modelName, string countryName, string lang)
        {
            try
            { 
                // アクセス開始
                var proxy = System.Net.WebRequest.GetSystemWebProxy();
                // Each call builds a new HttpService behind the system proxy with default
                // credentials and a 6000 ms timeout.
                proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                Service.HttpService httpService = new Service.HttpService(6000, proxy);
                
                // Query values are appended without URL escaping, and the whole URL then passes
                // through UrlOverwrite. For example, model X, country JP and lang ja give host +
                // /capabilities/v1?model=X&country_spec=JP&language=ja before any rewrite.
                var requestUrl = ServiceConfiguration.UrlOverwrite(ServiceConfiguration.GetClientUrl(_config) + @"/capabilities/v1?model=" + modelName + "&country_spec=" + countryName + "&language=" + lang);
                // Sends Basic authentication built from the client name and the key for the
                // configured environment.
                var result = await httpService.GetResponseContent(requestUrl, ServiceConfiguration.ClientName, ServiceConfiguration.GetClientKey(_config)).ConfigureAwait(false);
                // A null body covers both a non-success status and a transport exception caught in
                // HttpService, so both map to ConnectionFailed.
                if (result.Value != null)
                {
                    //SSSから取得したJSONデータをServiceCapabilityResponseへデシリアライズする
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(result.Value)))
                    {
                        // The simple dictionary format reads JSON objects such as titles or
                        // captions as plain key-value maps instead of arrays of Key/Value entries.
                        var settings = new DataContractJsonSerializerSettings()
                        {
                            UseSimpleDictionaryFormat = true
                        };
                        var serializer = new DataContractJsonSerializer(typeof(SSS.ServiceCapabilityResponse), settings);
                        var data = serializer.ReadObject(ms) as ServiceCapabilityResponse;
                        // JSON members absent from the reply stay null in the returned object.
                        return new ServiceResult<ServiceCapabilityResponse>(data, ResultCode.Supported);
                    }
                    
                }
                else
                {
                    return new ServiceResult<ServiceCapabilityResponse>(null, ResultCode.ConnectionFailed, result.Exception);
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including malformed JSON rejected by the deserializer, is
                // reported as NotSupported rather than ConnectionFailed.
                return new ServiceResult<ServiceCapabilityResponse>(null, ResultCode.NotSupported, ex);
            }
        }

        /// <summary>
        /// PC専用リンク実行成果ページ登録情報を取得
        /// </summary>
        /// <param name="modelName">機器のモデル名</param>
        /// <param name="countryName">国</param>
        /// <param name="lang">「en」、「ja」など</param>
        /// <returns>機能実行パラメータ。</returns>
        [Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
        public async Task<ServiceResult<LinkToProgramRegistration>> GetPCLinkToProgramRegistration(string modelName, string countryName, string lang)
        {
            var result = await GetServiceCapabilityResponseAsync(modelName, countryName, lang).ConfigureAwait(false);
            if (result.ResultCode != ResultCode.Supported)
                return new ServiceResult<LinkToProgramRegistration>(null, result.ResultCode, result.Exception);

            // Service capabilities are matched by exact ID, and the first match wins.
            var pc_inst_support = result.Value?.Capabilities.ServiceCapabilities.FirstOrDefault(a => a.ID == "PC_LinkToProgramRegistration");
            if (pc_inst_support != null)
            {
                // Constructing the registration also downloads its icon synchronously.
                var task = new LinkToProgramRegistration(pc_inst_support.Parameters);
                return new ServiceResult<LinkToProgramRegistration>(task, ResultCode.Supported);
            }
            else
            {
                return new ServiceResult<LinkToProgramRegistration>(null, ResultCode.NotSupported);
            }
        }

        /// <summary>
        /// Bolログインリンクを取得
        /// </summary>
        /// <param name="modelName">機器のモデル名</param>
        /// <param name="countryName">国</param>
        /// <param name="lang">「en」、「ja」など</param>
        /// <returns>Bolログインコード取得処理に使用するURL</returns>
        public async Task<ServiceResult<string>> GetZaldenoLoginUrl(string modelName, string countryName, string lang)
        {
            var result = await GetServiceCapabilityResponseAsync(modelName, countryName, lang).ConfigureAwait(false);
            if (result.ResultCode != ResultCode.Supported)
                return new ServiceResult<string>(null, result.ResultCode, result.Exception);

            // The response must contain ApiCapabilities. The login URL is taken from the first
            // "ZALDENO_API" entry.
            var zaldeno_login_url = result.Value?.Capabilities.ApiCapabilities.FirstOrDefault(a => a.ID == "ZALDENO_API");
            if (zaldeno_login_url != null)
            {
                // LoginUrl is returned with Supported even when it is null.
                return new ServiceResult<string>(zaldeno_login_url.Parameters.LoginUrl, ResultCode.Supported);
            }
            else
            {
                return new ServiceResult<string>(null, ResultCode.NotSupported);
            }
        }

        /// <summary>
        /// サービスへのURLを取得
        /// </summary>
        /// <param name="modelName">機器のモデル名</param>
        /// <param name="countryName">国</param>
        /// <param name="lang">「en」、「ja」など</param>
        /// <returns>サービスのURL</returns>
        [Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
        public async Task<ServiceResult<string>> GetServiceUrl(string modelName, string countryName, string lang)
        {
            // This goes through the registration, so it also triggers the icon download even
            // though only LinkTo is used.
            var result = await GetPCLinkToProgramRegistration(modelName, countryName, lang).ConfigureAwait(false);
            if (result.ResultCode != ResultCode.Supported)
            {
                return new ServiceResult<string>(null, result.ResultCode, result.Exception);
            }

            // A registration without LinkTo is reported as NotSupported.
            if (result.Value?.LinkTo != null)
            {
                return new ServiceResult<string>(result.Value.LinkTo, ResultCode.Supported);
            }
            else
            {
                return new ServiceResult<string>(null, ResultCode.NotSupported);
            }
        }

        /// <summary>
        /// サービスへのアイコンを取得
        /// </summary>
        /// <param name="modelName">機器のモデル名</param>
        /// <param name="countryName">国</param>
        /// <param name="lang">「en」、「ja」など</param>
        /// <returns>サービスのアイコンを取得</returns>
        [Obsolete("GetServiceCapabilityResponseAsyncを使用してください")]
        public async Task<ServiceResult<Stream>> GetServiceIcon(string modelName, string countryName, string lang)
        {
            var result = await GetPCLinkToProgramRegistration(modelName, countryName, lang).ConfigureAwait(false);
            if (result.ResultCode != ResultCode.Supported)
            {
                return new ServiceResult<Stream>(null, result.ResultCode, result.Exception);
            }

            // Icon is null when the download in the registration constructor failed. That case is
            // reported as NotSupported, not ConnectionFailed.
            if (result.Value?.Icon != null)
            {
                return new ServiceResult<Stream>(result.Value.Icon, ResultCode.Supported);
            }
            else
            {
                return new ServiceResult<Stream>(null, ResultCode.NotSupported);
            }
            
        }
    }
}
