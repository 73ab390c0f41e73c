/*
 * Reads one integer status value from a device over SNMP and returns it together with the SNMP
 * state in a MibResult. A new SNMP client is created and disposed on each call. The value is -1
 * whenever the connection fails, the query reports an error or the device returns no value.
 */
using Norvirex.Common.DeviceControl;
using Norvirex.Connection.Network;

namespace TorvoVia.ZALDENO.MIB
{
    public struct MibResult<T> : System.IDisposable
    {
        public BrSnmpResult.SnmpState State { get; private set; }
        public T Value { get; private set; }

        public MibResult(T value, BrSnmpResult.SnmpState state)
        {
            Value = value;
            State = state;
        }

        public void Dispose()
        {
            // Disposes the value only when T is itself disposable, so for MibResult<int> this does
            // nothing.
            if (Value is System.IDisposable v)
            {
                v.Dispose();
            }
        }
    }

    public class QueryBocService : IQueryBocService
    {
        public MibResult<int> GetBrMySoraClientStatus(string ipAddress)
        {
            MibResult<int> result;
            using (BrNetworkSnmpClient snmpClient = new BrNetworkSnmpClient())
            {
                // A failed connect gives value -1 with state BrSNMP_BAD_INSTANCE, the same state
                // an SNMP reply could carry.
                if (snmpClient.Connect(ipAddress) == true)
                {
                    var mySoraStatus = new Norvirex.Common.DeviceControl.BrOID.OID_BrMySoraClientStatus();
                    var oids = new System.Collections.Generic.List<Norvirex.Common.DeviceControl.BrOID.MIBQueryObject>() { mySoraStatus };

                    var oid = new BrOID(snmpClient);
                    // The outcome is read back afterwards from the query object in the list, not
                    // from this call.
                    oid.EvaluateOIDs(oids, 1000, 3);
                    var state = mySoraStatus.GetSnmpResult().State;

                    if (state != BrSnmpResult.SnmpState.BrSNMP_NO_ERROR)
                    {
                        result = new MibResult<int>(-1, state);
                    }
                    else
                    {
                        var value = mySoraStatus.GetValue();
                        // A successful query with no value also gives -1, so -1 with
                        // BrSNMP_NO_ERROR means the device returned nothing.
                        result = new MibResult<int>(value ?? -1, state);
                    }
                }
                else
                {
                    result = new MibResult<int>(-1, BrSnmpResult.SnmpState.BrSNMP_BAD_INSTANCE);
                }
            }

            return result;
        }
    }
}
