/*
 * Contract for the account and device calls of the service API. Every asynchronous member returns
 * an ApiResult that carries a fallback value and an exception on failure. The one synchronous
 * member checks the device's registration over SNMP and returns a plain bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvoVia.ZALDENO.MIB;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO.API
{
    public interface IZaldenoApiService
    {
        Task<ApiResult<bool>> IsServiceLinked(string serialNumber, string ipAddress);
        Task<ApiResult<DeviceLinkStatusResponse>> GetLinkStatus(string serialNumber);
        Task<ApiResult<List<string>>> GetServiceStatus(string serialNumber);
        Task<ApiResult<bool>> LinkToService(string deviceToken);
        Task<ApiResult<string>> GetLoginToken(string serialNumber);
        Task<ApiResult<string>> GetLoginTokenWithoutDevice();
        bool IsBocRegisteredViaMib(string ipAddress);

        Task<ApiResult<string>> GetSupplyServicePortalUrl(string redirectUrl, string serialNumber, string requestFrom,
            string countryName = null, string language = null, string serviceStatus = null, UtmParamInfo utmInfo = null);
    }
}
