/*
 * Reads and writes a device's Boc-related flags through MIB get and set requests sent to the
 * device's IP address. LoadDeviceSettings fills BocSupported and the three MibState properties,
 * and SettingsCanBeChanged combines them, so LoadDeviceSettings must run first for that property
 * to reflect the device. ChangeSettings reads the support flag again by itself and then writes one
 * value to each listed OID. Every request goes through the private GetRequest and SetRequest
 * wrappers, which retry and turn any lasting error into Failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class BocLogService
    {
        /// <summary>
        /// Undefined is what every state property holds until a load sets it; NotSupported records
        /// an Unsupported answer, while Enable and Disable record a successful read.
        /// </summary>
        public enum MibState { Undefined, NotSupported, Enable, Disable }
        public static readonly string MIB_BOC_SUPPORT = "1.3.6.1.4.1.2435.2.4.3.2435.5.44.3.1.4.1";
        public static readonly string MIB_MYSORA_ENABLE = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.32.0";
        public static readonly string MIB_BOC_ENABLE = "1.3.6.1.4.1.2435.2.4.3.2435.5.44.3.1.5.1";
        public static readonly string MIB_BOC_OPE_ENABLE = "1.3.6.1.4.1.2435.2.4.3.2435.5.44.4.0";
        /// <summary>
        /// Responses are compared only against MIB_TRUE, so any other successful value, not just
        /// MIB_FALSE, reads as Disable.
        /// </summary>
        public static readonly int MIB_TRUE = 1;
        public static readonly int MIB_FALSE = 0;
        /// <summary>
        /// Maximum attempts per request in GetRequest and SetRequest, with no delay between
        /// attempts.
        /// </summary>
        private const int MIB_RETRY_COUNT = 5;

        /// <summary>
        /// Holds the IP address taken from the device info; every request is sent to it.
        /// </summary>
        public string DestinationPort { get; }
        /// <summary>
        /// Returns false when Boc is unsupported, and also when MySora, Boc and the operational
        /// flag are all already on, where an unsupported operational flag counts as on; otherwise
        /// returns true. Example: MySora Enable, Boc Enable and BocOpe Disable give true, and
        /// states still Undefined after a partly failed load also give true.
        /// </summary>
        public bool SettingsCanBeChanged
        {
            get
            {
                if (BocSupported)
                {
                    if (MySoraState == MibState.Enable && BocState == MibState.Enable)
                    {
                        if (BocOpeState == MibState.Enable || BocOpeState == MibState.NotSupported)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // 一括利用機能をサポートしていない場合
                return false;
            }
        }
        public bool BocSupported { get; private set; }
        public MibState MySoraState { get; private set; }
        public MibState BocState { get; private set; }
        public MibState BocOpeState { get; private set; }
        public BocLogService(Core.DeviceSearching.FoundDeviceInfo deviceInfo)
        {
            DestinationPort = deviceInfo.IpAddress;
        }

        /// <summary>
        /// Stops after the support read unless that read succeeds with MIB_TRUE. A failed support
        /// read leaves BocSupported unchanged, and a successful read of any other value sets it
        /// false without touching the three states. The three later reads run in sequence, and each
        /// keeps its old state on a Failed result.
        /// </summary>
        public async Task LoadDeviceSettings()
        {
            var result = await GetRequest(DestinationPort, MIB_BOC_SUPPORT);
            if (result.Error == MIBCommunicationService.MibRequestErrorType.Success)
            {
                BocSupported = result.Response == MIB_TRUE;
                if (BocSupported == true)
                {
                    result = await GetRequest(DestinationPort, MIB_MYSORA_ENABLE);
                    switch (result.Error)
                    {
                        case MIBCommunicationService.MibRequestErrorType.Success:
                            MySoraState = result.Response == MIB_TRUE ? MibState.Enable : MibState.Disable;
                            break;
                        case MIBCommunicationService.MibRequestErrorType.Unsupported:
                            MySoraState = MibState.NotSupported;
                            break;
                        default:
                            // 予期しない応答の場合は状態を更新しない
                            break;
                    }

                    result = await GetRequest(DestinationPort, MIB_BOC_ENABLE);
                    switch (result.Error)
                    {
                        case MIBCommunicationService.MibRequestErrorType.Success:
                            BocState = result.Response == MIB_TRUE ? MibState.Enable : MibState.Disable;
                            break;
                        case MIBCommunicationService.MibRequestErrorType.Unsupported:
                            BocState = MibState.NotSupported;
                            break;
                        default:
                            // 予期しない応答の場合は状態を更新しない
                            break;
                    }

                    result = await GetRequest(DestinationPort, MIB_BOC_OPE_ENABLE);
                    switch (result.Error)
                    {
                        case MIBCommunicationService.MibRequestErrorType.Success:
                            BocOpeState = result.Response == MIB_TRUE ? MibState.Enable : MibState.Disable;
                            break;
                        case MIBCommunicationService.MibRequestErrorType.Unsupported:
                            BocOpeState = MibState.NotSupported;
                            break;
                        default:
                            // 予期しない応答の場合は状態を更新しない
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes MIB_TRUE to all three flags in the order MySora, Boc, operational.
        /// </summary>
        public async Task<bool> EnableSettings()
        {
            var oidList = new List<string> { MIB_MYSORA_ENABLE, MIB_BOC_ENABLE, MIB_BOC_OPE_ENABLE };
            return await ChangeSettings(oidList, MIB_TRUE);
        }

        public async Task<bool> DisableSettings()
        {
            // 一括アップロード機能を無効化するのは
            // BocとBocOperational だけで良い
            var oidList = new List<string> { MIB_BOC_ENABLE, MIB_BOC_OPE_ENABLE };
            return await ChangeSettings(oidList, MIB_FALSE);
        }

        /// <summary>
        /// Support is checked again here, so this works without LoadDeviceSettings; every OID is
        /// still written after a failure, and the result is false if any single write failed; an
        /// operational flag the device does not support counts as written, as in SettingsCanBeChanged.
        /// </summary>
        public async Task<bool> ChangeSettings(List<string> oidList, int value)
        {
            var succeed = true;

            var result = await GetRequest(DestinationPort, MIB_BOC_SUPPORT);
            // Writes nothing when the support flag cannot be read or reads as anything other than
            // MIB_TRUE.
            if (result.Error == MIBCommunicationService.MibRequestErrorType.Success && result.Response == MIB_TRUE)
            {
                foreach (var oid in oidList)
                {
                    result = await SetRequest(DestinationPort, oid, value);
                    if (result.Error != MIBCommunicationService.MibRequestErrorType.Success
                        && !(oid == MIB_BOC_OPE_ENABLE && result.Error == MIBCommunicationService.MibRequestErrorType.Unsupported))
                    {
                        succeed = false;
                    }
                }
            }
            else
            {
                succeed = false;
            }
            return succeed;
        }

        // このクラス専用のGetRequestは5回試行し、それでも失敗した場合に失敗とする
        private async Task<MIBCommunicationService.MIBRequestResult> GetRequest(string destination, string oid)
        {
            MIBCommunicationService.MIBRequestResult result = null;
            // Makes up to MIB_RETRY_COUNT attempts; Unsupported is a definite answer and is
            // returned at once instead of being retried.
            for (int count = MIB_RETRY_COUNT; count > 0; count--)
            {
                result = await MIBCommunicationService.GetRequest(destination, oid);
                if (result.Error == MIBCommunicationService.MibRequestErrorType.Success
                    || result.Error == MIBCommunicationService.MibRequestErrorType.Unsupported)
                {
                    return result;
                }
            }
            // After the last failed attempt, the device's own error kind is dropped and replaced
            // by a plain Failed result, which LoadDeviceSettings treats as no update.
            return new MIBCommunicationService.MIBRequestResult(MIBCommunicationService.MibRequestErrorType.Failed);
        }

        // このクラス専用のSetRequestは5回試行し、それでも失敗した場合に失敗とする
        private async Task<MIBCommunicationService.MIBRequestResult> SetRequest(string destination, string oid, int request)
        {
            MIBCommunicationService.MIBRequestResult result = null;
            // Retries the same way as GetRequest; a set that still fails is reported as Failed,
            // which ChangeSettings counts against the overall result.
            for (int count = MIB_RETRY_COUNT; count > 0; count--)
            {
                result = await MIBCommunicationService.SetRequest(destination, oid, request);
                if (result.Error == MIBCommunicationService.MibRequestErrorType.Success
                    || result.Error == MIBCommunicationService.MibRequestErrorType.Unsupported)
                {
                    return result;
                }
            }
            return new MIBCommunicationService.MIBRequestResult(MIBCommunicationService.MibRequestErrorType.Failed);
        }
    }
}
