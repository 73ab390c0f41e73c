/*
 * Asks a remote service whether data transfer is permitted for the user's country, and parses the
 * JSON reply into PermitCheckResultData. The constructor captures the URL, code and country once,
 * so a later test-mode change does not affect an instance that already exists. Every result
 * GetAsync builds has non-null Data, so LAMgmtService only needs null-conditional access on the
 * nested flags.
 */
using Norvirex;
using EasySetup.Core.SettingInformation;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace EasySetup.Core.ConsentManagement
{
    public class TransferPermitCheckerService
    {
        public string ServerUrl { get; set; }
        public string ServerCode { get; set; }
        public string CountryCode { get; set; }

        public TransferPermitCheckerService()
        {
            ServerUrl = ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite(ConsentManagementSettingService.Instance.TransferPermitCheckerServerURL);
            ServerCode = ConsentManagementSettingService.Instance.TransferPermitCheckerCode;
            CountryCode = EnvironmentService.GetEnvironmentInfo().CountryCode;
        }

        public async Task<PermitCheckResult> GetAsync()
        {
            using (var client = new TransferPermitChecker())
            {
                // A no-op logger is injected so the library writes nothing to the log.
                client.LoggerInjector(s => { return; });

                // The HTTP error value is not consulted; only an empty or null body marks the call
                // as failed.
                var (body, httpError) = await client.GetAsync(CountryCode, ServerUrl, ServerCode);

                if (string.IsNullOrEmpty(body))
                    return new PermitCheckResult(PermitCheckError.ErrorOccurred);

                // Malformed JSON throws here and the exception reaches the caller.
                var data = DeserializeFromJson<PermitCheckResultData>(body);

                return new PermitCheckResult(PermitCheckError.None, data);
            }
        }

        private static T DeserializeFromJson<T>(string jsonStr) where T : class
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                // The as cast yields null instead of throwing when the object read is not a T.
                return serializer.ReadObject(stream) as T;
            }
        }
    }

    public class PermitCheckResult
    {
        public PermitCheckError Error { get; set; }

        public PermitCheckResultData Data { get; set; }

        public PermitCheckResult(PermitCheckError error, PermitCheckResultData data = null)
        {
            Error = error;
            // A null payload is replaced by an empty one so callers can read Data without a null
            // check; its TransferPermitFlg is still null.
            Data = data ?? new PermitCheckResultData();
        }
    }

    public class PermitCheckResultData
    {
        [DataMemberAttribute]
        public TransferPermitFlgData TransferPermitFlg { get; set; }

        [DataMemberAttribute]
        public string JudgeCountryMethod { get; set; }

        [DataMemberAttribute]
        public string Version { get; set; }

        [DataMemberAttribute]
        public string UserCountry { get; set; }

        /// <summary>
        /// Nested JSON object whose bool flags stay false when the reply leaves them out.
        /// </summary>
        public class TransferPermitFlgData
        {
            [DataMemberAttribute]
            public bool EULAtoJapan { get; set; }

            [DataMemberAttribute]
            public bool EULAtoUsa { get; set; }
        }
    }
}
