/*
 * Reads and writes a device's BOC log settings, and accepts only IPv4 network connections.
 * GetBocLogStatus opens an SNMP session, evaluates four integer OIDs and returns the ones that
 * answered together with their values. SetBocLogStatusAsync writes the settings through Phoenix
 * MIB posting when the device lists MibSetViaPhoenix, and through direct SNMP set requests
 * otherwise. Both write paths set the BOC enable and BOC OPE enable values, and they write the
 * MySora client enable value only when enabling. A write counts as successful when the MySora
 * write, if attempted, succeeded and at least one of the two BOC writes succeeded.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    using Norvirex.AppDevKit.Common;
    using Norvirex.Common.DeviceControl;
    using static Norvirex.Common.DeviceControl.BrOID;
    using Norvirex.Connection.Network;
    using Phoenix;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public static class QueryBOCService
    {
        /// <summary>
        /// These are the integer values written to every enable MIB: 1 turns a setting on and 0
        /// turns it off.
        /// </summary>
        private const int MIB_ENABLE = 1;
        private const int MIB_DISABLE = 0;
        public static List<(MIBQueryObject, int)> GetBocLogStatus(DeviceInfo devInfo)
        {
            // An unsupported interface throws here, naming the interface in the message.
            if (devInfo.ConnectionInfo.Interface != ConnectionType.IPv4Network)
            {
                throw new Exception($"Unsupported Interface : {devInfo.ConnectionInfo.Interface}");
            }

            using (var snmp = new BrNetworkSnmpClient())
            {
                // A failed connection throws in this reader, whereas the SNMP writer returns false
                // in the same case.
                if (snmp.Connect(devInfo.ConnectionInfo.IPAddress) == false)
                {
                    throw new Exception("SNMP connection Error : " + devInfo.ConnectionInfo.IPAddress);
                }
                var oid = new BrOID(snmp);

                var bocSupport = new OID_BOCSupport();
                var bocEnable = new OID_BOCEnable();
                var bocOPEEnable = new OID_BOCOPEEnable();
                var brMySoraClientEnable = new OID_BrMySoraClientEnable();
                var oids = new List<MIBQueryObject>() { bocSupport, bocEnable, bocOPEEnable, brMySoraClientEnable };
                // All four OIDs are evaluated in one call, with 1000 passed as the timeout and 3
                // as the retry count.
                oid.EvaluateOIDs(oids, 1000, 3);

                var bocQueryResults = new List<(MIBQueryObject, int)>();

                // The foreach casts each query object to IntegerMIBQueryObject, so each of the
                // four OID types must be of that kind or the loop throws InvalidCastException.
                foreach (IntegerMIBQueryObject query in oids)
                {
                    // Queries that did not succeed are left out, so the list can hold anywhere
                    // from zero to four entries. A successful query without a value is recorded as
                    // -1.
                    if (query.GetSnmpResult().State == BrSnmpResult.SnmpState.SUCCESS)
                    {
                        bocQueryResults.Add((query, query.GetValue().GetValueOrDefault(-1)));
                    }
                }

                return bocQueryResults;
            }
        }

        public static async Task<bool> SetBocLogStatusAsync(DeviceInfo devInfo, bool enableBoCLogStatus)
        {
            if (devInfo.ConnectionInfo.Interface != ConnectionType.IPv4Network)
            {
                throw new Exception($"Unsupported Interface : {devInfo.ConnectionInfo.Interface}");
            }

            // The write route depends only on the device's SupportedFunctions list.
            if (devInfo.SupportedFunctions.Contains(SupportFunction.MibSetViaPhoenix))
            {
                return await SetBocLogStatusViaPhoenixAsync(devInfo, enableBoCLogStatus);
            }
            else
            {
                return SetBocLogStatusViaMib(devInfo, enableBoCLogStatus);
            }
        }

        private static bool SetBocLogStatusViaMib(DeviceInfo devInfo, bool enableBoCLogStatus)
        {
            int timeOut = 1000;
            int retryCount = 3;
            using (var snmp = new BrNetworkSnmpClient())
            {
                if (snmp.Connect(devInfo.ConnectionInfo.IPAddress) == false)
                {
                    return false;
                }

                int value = enableBoCLogStatus ? MIB_ENABLE : MIB_DISABLE;



                var mibAndNodes = new List<(MIBQueryObject mib, BrAsn1Node node)>();

                // The MySora client enable is written first and only when enabling. Disabling
                // leaves that setting unchanged.
                if (enableBoCLogStatus)
                {
                    mibAndNodes.Add((new OID_BrMySoraClientEnable(), new BrAsn1Integer(value)));
                }

                mibAndNodes.AddRange(new List<(MIBQueryObject mib, BrAsn1Node node)>
                {
                    (new OID_BOCEnable(), new BrAsn1Integer(value)),
                    (new OID_BOCOPEEnable(), new BrAsn1Integer(value)),

                });

                var result = new List<(MIBQueryObject, BrSnmpResult.SnmpState)>();

                foreach (var (mib, node) in mibAndNodes)
                {
                    const BrAsn1ProtocolDataUnit.Function FUNCTION = BrAsn1ProtocolDataUnit.Function.SetRequest;
                    // Each MIB is sent in its own SetRequest, so a failed set does not stop the
                    // ones that follow. Every result state is kept for the checks below.
                    var reqSnmp = new BrSnmpRequest(FUNCTION, 0, 1, "internal");
                    reqSnmp.AddVarbind(mib.Mib, node);
                    result.Add((mib, snmp.RequestSet(reqSnmp, timeOut, retryCount).State));
                }

                // When disabling, the MySora check counts as passed. For example, when enabling
                // with MySora SUCCESS, BOC failed and OPE SUCCESS, the method returns true. A
                // MySora failure returns false whatever the BOC results are.
                var mySoraResult = enableBoCLogStatus ? result.FirstOrDefault(m => m.Item1.OidType == PredefinedOidType.BrMySoraClientEnable).Item2 == BrSnmpResult.SnmpState.SUCCESS : true;
                var bocResult = result.FirstOrDefault(m => m.Item1.OidType == PredefinedOidType.BOCEnable).Item2 == BrSnmpResult.SnmpState.SUCCESS;
                var opeResult = result.FirstOrDefault(m => m.Item1.OidType == PredefinedOidType.BOCOPEEnable).Item2 == BrSnmpResult.SnmpState.SUCCESS;

                return mySoraResult && (bocResult || opeResult);

            }
        }

        /// <summary>
        /// Uses the same write order and the same success rule as the SNMP path, but sends all
        /// values in one posted request.
        /// </summary>
        private static async Task<bool> SetBocLogStatusViaPhoenixAsync(DeviceInfo devInfo, bool enableBoCLogStatus)
        {
            try
            {
                using (var client = new MIBviaPhoenix("Public", "0000"))
                {
                    var req = new Request
                    {
                        Items = new List<Mib>()
                    };

                    // Keys are the original OID strings of the same MIB classes the SNMP path
                    // uses, so each response item can be matched back by key.
                    string mySoraEnableKey = new OID_BrMySoraClientEnable().Mib.Original;
                    string bocEnableKey = new OID_BOCEnable().Mib.Original;
                    string bocOPEEnableKey = new OID_BOCOPEEnable().Mib.Original;

                    var value = enableBoCLogStatus ? MIB_ENABLE : MIB_DISABLE;

                    if (enableBoCLogStatus)
                    {
                        req.Items.Add(new IntMib { Key = mySoraEnableKey, value = value });
                    }
                    req.Items.Add(new IntMib { Key = bocEnableKey, value = value });
                    req.Items.Add(new IntMib { Key = bocOPEEnableKey, value = value });

                    var res = await client.PostMibAsync(devInfo.ConnectionInfo.IPAddress, req);

                    // A status of "0" counts as success. A missing item gives null, which is not
                    // "0", so it counts as failure.
                    var mySoraResult = enableBoCLogStatus ? res.Items.FirstOrDefault(i => i.Key == mySoraEnableKey)?.Status == "0" : true;
                    var bocResult = res.Items.FirstOrDefault(i => i.Key == bocEnableKey)?.Status == "0";
                    var opeResult = res.Items.FirstOrDefault(i => i.Key == bocOPEEnableKey)?.Status == "0";

                    return mySoraResult && (bocResult || opeResult);
                }
            }
            catch
            {
                // Any exception from creating the client, posting or reading the response is
                // reported as false instead of being thrown.
                return false;
            }
        }
    }
}
