/*
 * Sends a user's consent record for a found device, but only after a transfer-permit check allows
 * it. TrySendAgreementAsync validates the device, asks TransferPermitCheckerService for the
 * permission flags, and then calls SendAgreementAsync, which builds a client from the shared
 * consent settings and posts a ClientInfo body. Every outcome, thrown exceptions included, becomes
 * an LAMgmtResultCode.
 */
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using LAMgmtLib;
using System;
using System.Threading.Tasks;

namespace EasySetup.Core.ConsentManagement
{
    public class LAMgmtService
    {
        public FoundDeviceInfo DeviceInfo { get; set; }
        public string BID { get; set; }
        public AppLangID LangID { get; set; }
        public string ConsentDocumentID { get; set; }
        public bool ConsentResultFlg { get; set; }

        public LAMgmtService(FoundDeviceInfo info, AppLangID langID, bool useTestServer = false, bool flg = true, string bid = null)
        {
            DeviceInfo = info;
            LangID = langID;
            // A missing branch ID is sent as an empty string rather than null.
            BID = bid ?? string.Empty;
            ConsentResultFlg = flg;

            // Test mode must be switched on before the document ID is formatted below, because the
            // format string is read from the shared settings at that moment; test mode turned on
            // by an earlier instance also stays on for this one.
            if (useTestServer)
            {
                // Enforce test setting
                ConsentManagementSettingService.Instance.OverwriteTestSettings();
            }
            ConsentDocumentID = string.Format(ConsentManagementSettingService.Instance.ConsentDocumentID, AppLangService.GetResourceIDForConsent(LangID));
        }

        public async Task<LAMgmtResult> TrySendAgreementAsync()
        {
            // The consent body needs both the model name and the serial number, so a null device
            // or an empty value stops here with no network call.
            if (string.IsNullOrEmpty(DeviceInfo?.ModelNameWithoutVendorName) || string.IsNullOrEmpty(DeviceInfo?.SerialNumber))
            {
                return new LAMgmtResult(LAMgmtResultCode.NoDeviceParameterError);
            }

            var checker = new TransferPermitCheckerService();
            // This catch covers both the permit check and the send, so a thrown network error or
            // JSON parse error becomes ConnectionError.
            try
            {
                var result = await checker.GetAsync();

                // Missing data counts as not permitted. An empty server body gives a result with
                // empty Data whose TransferPermitFlg is null, so it ends as
                // TransferPermissionError, not ConnectionError.
                if (result?.Data?.TransferPermitFlg?.EULAtoJapan ?? false)
                {
                    var resultCode = await SendAgreementAsync();

                    return new LAMgmtResult(resultCode);
                }
                else
                {
                    return new LAMgmtResult(LAMgmtResultCode.TransferPermissionError);
                }
            }
            catch
            {
                return new LAMgmtResult(LAMgmtResultCode.ConnectionError);
            }
        }

        /// <summary>
        /// Expects DeviceInfo to be non-null, which TrySendAgreementAsync checks before calling.
        /// Only the success flag of the send is used; the second tuple value is discarded.
        /// </summary>
        public async Task<LAMgmtResultCode> SendAgreementAsync()
        {
            // The endpoint host from settings is wrapped as an https URL with a trailing slash and
            // then passed through the server URL override.
            var idb = new LAMgmt(
                new Parameters()
                {
                    GlobalDeviceEndpoint = ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite("https://" + ConsentManagementSettingService.Instance.GlobalDeviceEndPoint + "/"),
                    Id = ConsentManagementSettingService.Instance.ClientDeviceID,
                    IdScope = ConsentManagementSettingService.Instance.IDScope,
                    PrimaryKey = ConsentManagementSettingService.Instance.PrimaryKey
                },
                new Logger())
            {
            };

            // The device serial number serves as the client ID, and the consent time is stamped in
            // UTC when the body is built.
            var consentBody = new ClientInfo()
            {
                CLIENT_ID = DeviceInfo.SerialNumber,
                CLIENT_BRANCH_ID = BID,
                CONSENT_DOCUMENT_ID = ConsentDocumentID,
                CONSENT_RESULT_FLG = ConsentResultFlg,
                CONSENT_UTC_DATE = DateTime.UtcNow,
                PRODUCT_SERIES_NAME = DeviceInfo.ModelNameWithoutVendorName,
                APPLICATION_ID = ConsentManagementSettingService.Instance.ApplicationID
            };

            var (flg, _) = await idb.SendAsync(consentBody);
            return flg ? LAMgmtResultCode.Success : LAMgmtResultCode.SendInfomationError;
        }
    }

    /// <summary>
    /// Routes the library's log output into the application debug log at debug level.
    /// </summary>
    internal class Logger : ILogger
    {
        public void Write(string dbgMessage)
        {
            DebugLog.WriteLog(dbgMessage, DebugLog.LogTypeDebug);
        }
    }
}
