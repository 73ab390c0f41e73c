/*
 * Each service API call follows the same sequence. It loads the stored access token and stops with
 * ServiceUnauthorizedException when the token is empty. Otherwise it sends a command through
 * IApiCommandService and switches on the HTTP status to return either the value or an exception
 * inside an ApiResult. A 401 from any call deletes the stored token, so the next call fails at the
 * token check without sending a request. Unmatched statuses add the status to a per-method base
 * number.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TorvoVia.ZALDENO.Exceptions;
using TorvoVia.ZALDENO.MIB;
using TorvoVia.Data;
using TorvoVia.Service;

namespace TorvoVia.ZALDENO.API
{
    public class ZaldenoApiService : IZaldenoApiService
    {
        private readonly IZaldenoAccountService _zaldenoAccountService;
        private readonly IApiCommandService _apiCommandService;
        private readonly IQueryBocService _queryBocService;

        /// <summary>
        /// A null queryBocService is replaced by a new QueryBocService, and apiCommandService is
        /// stored as given.
        /// </summary>
        public ZaldenoApiService(IApiCommandService apiCommandService, IQueryBocService queryBocService = null)
        {
            // The account service is always created here and cannot be supplied by the caller.
            _zaldenoAccountService = new ZaldenoAccountService();
            _apiCommandService = apiCommandService;
            _queryBocService = queryBocService ?? new QueryBocService();
        }

        /// <summary>
        /// Returns true only when the server reports the device as Linked and the device's own SNMP
        /// status is not one of the unregistered or error states.
        /// </summary>
        [Obsolete("GetLinkStatusを使用してください")]
        public async Task<ApiResult<bool>> IsServiceLinked(string serialNumber, string ipAddress)
        {
            // The ?. turns a missing account record into a null token, which the next check treats
            // the same as an empty one.
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo().ConfigureAwait(false))?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<bool>(false, new ServiceUnauthorizedException());
            }
            var command = new ServiceDeviceLinkStatusCommand(token, serialNumber);
            using (var apiResult = await _apiCommandService.ExecuteCommand<DeviceLinkStatusResponse>(command).ConfigureAwait(false))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.OK:
                        // A 200 with a null value means the body was absent or could not be
                        // parsed, because ParseResponse returns null on any failure.
                        if (apiResult.Value == null)
                        {
                            return new ApiResult<bool>(false,
                                new InitializationCommunicationException(36, "link status"));
                        }
                        // Any result other than 1 counts as not linked, and the device is then not
                        // queried.
                        if (apiResult.Value.GetStatus() == DeviceLinkStatusResponse.DeviceLinkStatus.NotLinked)
                        {
                            return new ApiResult<bool>(false, null);
                        }
                        // The SNMP check runs only after the server confirms the link, and its
                        // answer becomes the result.
                        var isBocLinked = IsBocRegisteredViaMib(ipAddress);
                        return new ApiResult<bool>(isBocLinked, null);
                    // -1 is not a real HTTP status, so it is matched by a cast and mapped to a
                    // communication exception.
                    case (HttpStatusCode)(-1):
                        return new ApiResult<bool>(false, new InitializationCommunicationException(68, "link status"));
                    case HttpStatusCode.Unauthorized:
                        // The token is deleted before returning, so later calls stop at the
                        // empty-token check until a new token is saved.
                        await DeleteZaldenoAccountToken().ConfigureAwait(false);
                        return new ApiResult<bool>(false, new ServiceUnauthorizedException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new ApiResult<bool>(false, new RemoteServerErrorException((int)apiResult.Code));
                    default:
                        // Every other status, including other 2xx codes, adds the status to a
                        // base; for example, 404 gives 2359296 + 404 = 2359700.
                        return new ApiResult<bool>(false, new InitializationUnknownException(2359296 + (int)apiResult.Code, "get link status"));
                }
            }
        }

        /// <summary>
        /// Uses the same status handling as IsServiceLinked but returns the parsed response itself
        /// with no SNMP check. Its awaits do not use ConfigureAwait(false), so they resume on the
        /// caller's synchronization context when there is one.
        /// </summary>
        public async Task<ApiResult<DeviceLinkStatusResponse>> GetLinkStatus(string serialNumber)
        {
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo())?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<DeviceLinkStatusResponse>(null, new ServiceUnauthorizedException());
            }
            var command = new ServiceDeviceLinkStatusCommand(token, serialNumber);
            using (var apiResult = await _apiCommandService.ExecuteCommand<DeviceLinkStatusResponse>(command))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.OK:
                        if (apiResult.Value == null)
                        {
                            return new ApiResult<DeviceLinkStatusResponse>(null,
                                new InitializationCommunicationException(36, "link status"));
                        }
                        return new ApiResult<DeviceLinkStatusResponse>(apiResult.Value, null);
                    case (HttpStatusCode)(-1):
                        return new ApiResult<DeviceLinkStatusResponse>(null, new InitializationCommunicationException(68, "link status"));
                    case HttpStatusCode.Unauthorized:
                        await DeleteZaldenoAccountToken();
                        return new ApiResult<DeviceLinkStatusResponse>(null, new ServiceUnauthorizedException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new ApiResult<DeviceLinkStatusResponse>(null, new RemoteServerErrorException((int)apiResult.Code));
                    default:
                        return new ApiResult<DeviceLinkStatusResponse>(null, new InitializationUnknownException(2359296 + (int)apiResult.Code, "get link status"));
                }
            }
        }

        /// <summary>
        /// On every failure path the value is an empty list rather than null, so callers can
        /// enumerate it without a null check.
        /// </summary>
        public async Task<ApiResult<List<string>>> GetServiceStatus(string serialNumber)
        {
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo())?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<List<string>>(new List<string>(), new ServiceUnauthorizedException());
            }
            var command = new ServiceGetServicesInUseCommand(token, serialNumber);
            using (var apiResult = await _apiCommandService.ExecuteCommand<GetServicesInUseResponse>(command))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.OK:
                        // A null response and a response without a services member both lead here.
                        if (apiResult.Value?.Services == null)
                        {
                            return new ApiResult<List<string>>(new List<string>(),
                                new InitializationCommunicationException(40, "get service status"));
                        }
                        return new ApiResult<List<string>>(apiResult.Value.Services, null);
                    case (HttpStatusCode)(-1):
                        return new ApiResult<List<string>>(new List<string>(), new InitializationCommunicationException(153, "get service status"));
                    case HttpStatusCode.Unauthorized:
                        await DeleteZaldenoAccountToken();
                        return new ApiResult<List<string>>(new List<string>(), new ServiceUnauthorizedException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new ApiResult<List<string>>(new List<string>(), new RemoteServerErrorException((int)apiResult.Code));
                    default:
                        // For example, a 403 gives 2621440 + 403 = 2621843.
                        return new ApiResult<List<string>>(new List<string>(), new InitializationUnknownException(2621440 + (int)apiResult.Code, "get service status"));
                }
            }
        }

        /// <summary>
        /// Treats the device as registered unless the SNMP read succeeded and returned one of the
        /// eight listed unregistered or error values. The query runs synchronously.
        /// </summary>
        public bool IsBocRegisteredViaMib(string ipAddress)
        {
            var result = _queryBocService.GetBrMySoraClientStatus(ipAddress);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                var unregisteredStatus = new List<BocRegistrationStatus>
                {
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_INITIALIZING,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_UNREGISTERED,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_CONNECTIONERROR_A,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_CLOCKERROR,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_EXPIRATIONERROR,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_INTERNALERROR_A,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_DNSERROR_A,
                    BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_DISABLE_A
                };
                // Any value outside the list, including one with no BocRegistrationStatus name,
                // counts as registered.
                return !unregisteredStatus.Contains((BocRegistrationStatus)result.Value);
            }

            // Treat the unknown state as a link
            return true;
        }

        /// <summary>
        /// Posts the device token to link the device to the signed-in account.
        /// </summary>
        public async Task<ApiResult<bool>> LinkToService(string deviceToken)
        {
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo().ConfigureAwait(false))?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<bool>(false, new ServiceUnauthorizedException());
            }
            var command = new ServiceLinkDeviceToAccountCommand(token, deviceToken);
            // The non-generic ExecuteCommand reads no body; its value is true for any 2xx status.
            using (var apiResult = await _apiCommandService.ExecuteCommand(command).ConfigureAwait(false))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.OK:
                        // Only 200 reaches here, so the value is true; other 2xx codes such as 204
                        // fall to default.
                        return new ApiResult<bool>(apiResult.Value, null);
                    case (HttpStatusCode)(-1):
                        return new ApiResult<bool>(false, new InitializationCommunicationException(70, "link to service"));
                    case HttpStatusCode.Unauthorized:
                        await DeleteZaldenoAccountToken().ConfigureAwait(false);
                        return new ApiResult<bool>(false, new ServiceUnauthorizedException());
                    // 422 is matched by a cast and reported as an already-registered exception.
                    case (HttpStatusCode)422:
                        return new ApiResult<bool>(false, new InitializationAlreadyRegisteredException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        // Here the server-error code includes the base; for example, 503 gives
                        // 2490368 + 503 = 2490871.
                        return new ApiResult<bool>(false, new RemoteServerErrorException(2490368 + (int)apiResult.Code));
                    default:
                        // The message carries the status name, such as error code=NotFound.
                        return new ApiResult<bool>(false, new InitializationUnknownException(2490368 + (int)apiResult.Code, $"error code={apiResult.Code}"));
                }
            }
        }

        /// <summary>
        /// Success for this call is 201 Created, so a 200 lands in default with 2424832 + 200 =
        /// 2425032.
        /// </summary>
        public async Task<ApiResult<string>> GetLoginToken(string serialNumber)
        {
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo())?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<string>(null, new ServiceUnauthorizedException());
            }
            var command = new ServiceGetLoginTokenCommand(token, serialNumber);
            using (var apiResult = await _apiCommandService.ExecuteCommand<GetLoginTokenResponse>(command))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.Created:
                        if (apiResult.Value != null)
                        {
                            // If the JSON lacks login_token, the returned value is null with no
                            // exception.
                            return new ApiResult<string>(apiResult.Value.LoginToken, null);
                        }
                        return new ApiResult<string>(null, new InitializationUnknownException(37, "portal url"));
                    case (HttpStatusCode)(-1):
                        return new ApiResult<string>(null, new InitializationCommunicationException(69, "portal url"));
                    case HttpStatusCode.Unauthorized:
                        await DeleteZaldenoAccountToken().ConfigureAwait(false);
                        return new ApiResult<string>(null, new ServiceUnauthorizedException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new ApiResult<string>(null, new RemoteServerErrorException(2424832 + (int)apiResult.Code));
                    default:
                        return new ApiResult<string>(null, new InitializationUnknownException(2424832 + (int)apiResult.Code, "login token"));
                }
            }
        }

        /// <summary>
        /// Works like GetLoginToken but without a device serial, using base 2686976 and a different
        /// code for a missing body.
        /// </summary>
        public async Task<ApiResult<string>> GetLoginTokenWithoutDevice()
        {
            var token = (await _zaldenoAccountService.LoadZaldenoAccountInfo())?.AccessToken;
            if (string.IsNullOrEmpty(token))
            {
                return new ApiResult<string>(null, new ServiceUnauthorizedException());
            }
            var command = new ServiceGetLoginTokenWithoutDeviceCommand(token);
            using (var apiResult = await _apiCommandService.ExecuteCommand<GetLoginTokenWithoutDeviceResponse>(command))
            {
                switch (apiResult.Code)
                {
                    case HttpStatusCode.Created:
                        if (apiResult.Value != null)
                        {
                            return new ApiResult<string>(apiResult.Value.LoginToken, null);
                        }
                        return new ApiResult<string>(null, new InitializationUnknownException(41, "login token"));
                    case (HttpStatusCode)(-1):
                        return new ApiResult<string>(null, new InitializationCommunicationException(69, "login token"));
                    case HttpStatusCode.Unauthorized:
                        await DeleteZaldenoAccountToken();
                        return new ApiResult<string>(null, new ServiceUnauthorizedException());
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new ApiResult<string>(null, new RemoteServerErrorException(2686976 + (int)apiResult.Code));
                    default:
                        return new ApiResult<string>(null, new InitializationUnknownException(2686976 + (int)apiResult.Code, "login token"));
                }
            }
        }

        /// <summary>
        /// Fetches a login token for the device and, if that succeeds, returns redirectUrl with
        /// login and locale parameters attached. Any failure comes back in Exception with a null
        /// value.
        /// </summary>
        public async Task<ApiResult<string>> GetSupplyServicePortalUrl(string redirectUrl, string serialNumber, string requestFrom,
            string countryName = null, string language = null, string serviceStatus = null, UtmParamInfo utmInfo = null)
        {
            var tokenResult = await GetLoginToken(serialNumber).ConfigureAwait(false);
            if (tokenResult.Exception != null)
            {
                return new ApiResult<string>(null, tokenResult.Exception);
            }
            var service = new LocalizeService();
            // An explicit country or language wins; only null, not an empty string, falls back to
            // the current region or language from LocalizeService.
            var country = countryName ?? service.GetCurrentRegion();
            var lang = language ?? service.GetCurrentLanguage();
            // Values are inserted without URL encoding. For example, token T, requestFrom app,
            // country JP and language ja give
            // login_token=T&request_from=app&country=JP&language=ja.
            var query = $"login_token={tokenResult.Value}&request_from={requestFrom}&country={country}&language={lang}";
            // Unlike country and language, an empty serviceStatus is left out entirely.
            if (!string.IsNullOrEmpty(serviceStatus))
            {
                query += $"&service_status={serviceStatus}";
            }
            if (utmInfo != null)
            {
                query += $"&{utmInfo.GetUtmQuery()}";
            }
            // A ? is always appended, so a redirectUrl that already has a query gains a second ?
            // mark.
            var url = $"{redirectUrl}?{query}";
            return new ApiResult<string>(url, null);
        }

        /// <summary>
        /// Awaits deletion of the stored account info and ignores the bool it returns.
        /// </summary>
        private async Task DeleteZaldenoAccountToken()
        {
            await _zaldenoAccountService.DeleteZaldenoAccountInfo().ConfigureAwait(false);
        }
    }
}
