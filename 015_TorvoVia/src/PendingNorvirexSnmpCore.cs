// TEMPORARY, delete at merge: the members of 009's SNMP core (Norvirex.Common.DeviceControl,
// Norvirex.Connection.Network; written by another helper) that 015's QueryBocService and
// ZaldenoApiService call, so that 015 builds before that core is merged. No SNMP here: Connect
// always fails, so QueryBocService reports BrSNMP_BAD_INSTANCE. With the real core merged this file
// would shadow it (warning CS0436), so it must go then.
using System;
using System.Collections.Generic;

namespace Norvirex.Common.DeviceControl
{
    public class BrSnmpResult
    {
        public enum SnmpState
        {
            Success = 0,
            BrSNMP_NO_ERROR = 0,
            BrSNMP_BAD_INSTANCE = 1,
        }

        public SnmpState State { get; set; }
    }

    public class BrOID
    {
        public BrOID(Norvirex.Connection.Network.BrNetworkSnmpClient client)
        {
        }

        public void EvaluateOIDs(List<MIBQueryObject> oids, int timeout, int tryCount)
        {
            throw new NotSupportedException("SNMP core not merged yet");
        }

        public abstract class MIBQueryObject
        {
            public BrSnmpResult GetSnmpResult() => throw new NotSupportedException("SNMP core not merged yet");
        }

        public class OID_BrMySoraClientStatus : MIBQueryObject
        {
            public int? GetValue() => throw new NotSupportedException("SNMP core not merged yet");
        }
    }
}

namespace Norvirex.Connection.Network
{
    public class BrNetworkSnmpClient : IDisposable
    {
        public bool Connect(string ipAddress) => false;

        public void Dispose()
        {
        }
    }
}
