/*
 * Reads device properties over SNMP into typed query objects. A caller builds a list of
 * MIBQueryObject subclasses, one per property, and passes it to EvaluateOIDs on a BrOID bound to a
 * BrSnmpClient. Single objects are fetched together with GET, and table columns are walked with
 * GETNEXT. Each object receives a BrSnmpResult through SetResult, picks out the value stored under
 * its own OID, and exposes it through a typed GetValue, while IsEvaluated tells whether a usable
 * value arrived. Request IDs come from one static counter shared by every BrOID instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// Names of the predefined objects; each OID_ class carries its own.
    /// </summary>
    public enum PredefinedOidType
    {
        /// <summary>
        /// Undefined is the first member, so it is also the enum's default value.
        /// </summary>
        Undefined,
        SerialNumber, VendorID, StatusDisplay, InterfaceMacAddress, ModelName,
        NodeName, Location, VendorName, DeviceID, LanMac, WlanMac, WidiMac,
        PrintEngineType, ScanSupport, FaxSupport, PhoenixSupport, PhoenixVersion, PhoenixEnabled,
        PhoenixCapabilityType, PhoenixCapabilityStatus, PCAppWorkflowSupport,
        BOCSupport, BOCEnable, BOCOPEEnable, BrMySoraClientEnable, BrMySoraClientStatus,
        BrMultiIfActiveIf, ButtonRegistrationSupport, BrZaldenoAuthPanelType, SupportIPS,
        PrintDuplex, PrintColor, PrintPSSupport, PrintBrCommonPDLSupport, PrintBrCommonPDLAutoRotate, PrintHBPSupport,
        PrintCopyPrintSupport, PrinterPageRotateCommandSuppress, FirmwareRomSubVersion, CapablityLandscapePaperCount,
        PrintIPrintInfo,
    }

    /// <summary>
    /// Reads predefined objects from one device: each query object gets the reply to its OID.
    /// </summary>
    public partial class BrOID
    {
        /// <summary>
        /// The standard MIB-II prefix. Suffixes are appended directly, so they must not start with
        /// a dot.
        /// </summary>
        private const string STANDARD = "1.3.6.1.2.1.";
        // Objects with no standard MIB number are numbered here, in one private subtree.
        private const string PRIVATE = "1.3.6.1.4.1.2435.99.";
        /// <summary>
        /// Static, so IDs keep rising across all BrOID instances and each request carries an ID its
        /// reply can be matched against.
        /// </summary>
        private static int _requestId = 1;
        /// <summary>
        /// All requests go through this client. With BrNetworkSnmpClient, an unconnected client
        /// makes every request return BrSNMP_BAD_INSTANCE.
        /// </summary>
        private readonly BrSnmpClient _client;

        /// <summary>
        /// The client is not connected here; the caller connects it before evaluating.
        /// </summary>
        public BrOID(BrSnmpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// GETs all the single objects in one request; when the device lacks one of them
        /// (noSuchName) each is asked on its own, so the others are still evaluated. A table
        /// column (ArraysMIBQueryObject) is read entry by entry with GETNEXT.
        /// </summary>
        public void EvaluateOIDs(List<MIBQueryObject> oids, int timeout, int tryCount)
        {
            // IColumnQuery is private to BrOID, so only ArraysMIBQueryObject subclasses count as
            // columns; all other objects are scalars.
            var scalars = oids.Where(o => !(o is IColumnQuery)).ToList();
            // With no scalars, result stays null, but the loop below then never runs, so it is
            // never dereferenced.
            var result = scalars.Count > 0 ? Get(scalars, timeout, tryCount) : null;
            foreach (var oid in scalars)
            {
                // Example: three scalars, one unknown to the device. The joint GET returns
                // NoSuchName, so each of the three is asked again alone: two succeed, and only the
                // unknown one keeps NoSuchName. A lone scalar is not retried, and other failure
                // states such as ConnectionError are shared by all without a retry.
                oid.SetResult(result.State == BrSnmpResult.SnmpState.NoSuchName && scalars.Count > 1
                    ? Get(new List<MIBQueryObject> { oid }, timeout, tryCount)
                    : result);
            }
            // Except uses reference equality here and yields distinct items, so a column object
            // listed twice is walked once.
            foreach (var column in oids.Except(scalars))
            {
                // Columns are walked one after another, after the scalars, each with its own
                // series of requests.
                column.SetResult(Walk(column.Mib, timeout, tryCount));
            }
        }

        private BrSnmpResult Get(List<MIBQueryObject> oids, int timeout, int tryCount)
        {
            // Version 0 is SNMP v1, and the community is "public".
            var request = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, _requestId++, 0, "public");
            foreach (var oid in oids)
            {
                // Each varbind carries a Null value, as a GET request needs.
                request.AddVarbind(oid.Mib);
            }
            return _client.RequestGet(request, timeout, tryCount);
        }

        /// <summary>
        /// The entries under the column, in order, as one successful result; a device that
        /// has none gives an empty list.
        /// </summary>
        private BrSnmpResult Walk(BrMIB column, int timeout, int tryCount)
        {
            // Collected (OID, value) pairs in the order the device returns them.
            var entries = new List<KeyValuePair<BrMIB, BrAsn1Node>>();
            // The walk starts at the column OID itself, so the first GETNEXT returns the column's
            // first entry.
            for (var next = column; ;)
            {
                var request = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetNextRequest, _requestId++, 0, "public");
                request.AddVarbind(next);
                var result = _client.RequestGet(request, timeout, tryCount);
                // Failures before any usable reply are returned as they are. The column then gets
                // a non-success result and its IsEvaluated stays false.
                if (result.State == BrSnmpResult.SnmpState.ConnectionError || result.State == BrSnmpResult.SnmpState.BrSNMP_BAD_INSTANCE)
                {
                    return result;
                }
                // An empty reply gives the default pair, whose Key is null, which the next check
                // catches.
                var entry = result.Results.FirstOrDefault();
                if (result.State != BrSnmpResult.SnmpState.Success || entry.Key == null
                    || !entry.Key.Original.StartsWith(column.Original + ".") || entry.Value is BrAsn1Null)
                {
                    return new BrSnmpResult(BrSnmpResult.SnmpState.Success, entries);
                }
                entries.Add(entry);
                // The next GETNEXT continues from the entry just read.
                next = entry.Key;
            }
        }

        public abstract class MIBQueryObject
        {
            /// <summary>
            /// Kept so GetSnmpResult can report how the request went.
            /// </summary>
            private BrSnmpResult _result;

            /// <summary>
            /// BrMIB trims spaces and surrounding dots from the OID.
            /// </summary>
            protected MIBQueryObject(string oid, PredefinedOidType oidType)
            {
                Mib = new BrMIB(oid);
                OidType = oidType;
            }

            public BrMIB Mib { get; }

            public PredefinedOidType OidType { get; }

            /// <summary>
            /// The value the reply holds for this object, or null before a successful reply.
            /// </summary>
            protected BrAsn1Node Node { get; private set; }

            /// <summary>
            /// Called by EvaluateOIDs, either with the shared result or with a single-object
            /// result.
            /// </summary>
            internal virtual void SetResult(BrSnmpResult result)
            {
                _result = result;
                // The value is the one whose key equals this Mib exactly. If no key matches, the
                // default pair gives a null Value, so Node stays null.
                Node = result.State == BrSnmpResult.SnmpState.Success
                    ? result.Results.FirstOrDefault(r => Mib.Equals(r.Key)).Value
                    : null;
            }

            /// <summary>
            /// Before any SetResult, this reports ConnectionError instead of null.
            /// </summary>
            public BrSnmpResult GetSnmpResult() => _result ?? new BrSnmpResult(BrSnmpResult.SnmpState.ConnectionError);

            /// <summary>
            /// True once a successful reply gave this object a value of its kind.
            /// </summary>
            public virtual bool IsEvaluated() => Node != null && IsOfKind(Node);

            /// <summary>
            /// Lets a subclass reject a reply value of the wrong ASN.1 type, including a Null
            /// exception value.
            /// </summary>
            protected abstract bool IsOfKind(BrAsn1Node node);
        }

        public abstract class IntegerMIBQueryObject : MIBQueryObject
        {
            protected IntegerMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            protected override bool IsOfKind(BrAsn1Node node) => node is BrAsn1Integer;

            /// <summary>
            /// Null until an integer value has arrived.
            /// </summary>
            public int? GetValue() => (Node as BrAsn1Integer)?.GetValue();
        }

        /// <summary>
        /// An INTEGER that is true when 1.
        /// </summary>
        public abstract class BooleanMIBQueryObject : MIBQueryObject
        {
            protected BooleanMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            protected override bool IsOfKind(BrAsn1Node node) => node is BrAsn1Integer;

            /// <summary>
            /// Example: 1 gives true, 2 or 0 give false, and a missing or non-integer value gives
            /// null.
            /// </summary>
            public bool? GetValue() => Node is BrAsn1Integer i ? i.GetValue() == 1 : (bool?)null;
        }

        public abstract class StringMIBQueryObject : MIBQueryObject
        {
            protected StringMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            protected override bool IsOfKind(BrAsn1Node node) => node is BrAsn1OctetString;

            /// <summary>
            /// Null unless the value is an OCTET STRING.
            /// </summary>
            public string GetValue() => (Node as BrAsn1OctetString)?.GetStringValue();
        }

        public abstract class ByteArraysMIBQueryObject : MIBQueryObject
        {
            protected ByteArraysMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            protected override bool IsOfKind(BrAsn1Node node) => node is BrAsn1OctetString;

            /// <summary>
            /// Returns the raw octets, for MAC addresses among others.
            /// </summary>
            public byte[] GetValue() => (Node as BrAsn1OctetString)?.GetValue();
        }

        /// <summary>
        /// A marker only. EvaluateOIDs uses it to route objects to Walk.
        /// </summary>
        private interface IColumnQuery
        {
        }

        /// <summary>
        /// A table column: its entries Mib.1, Mib.2, ... in order.
        /// </summary>
        public abstract class ArraysMIBQueryObject<T> : MIBQueryObject, IColumnQuery
        {
            /// <summary>
            /// Null until a successful read; an empty list when the column has no entries.
            /// </summary>
            private List<T> _values;

            protected ArraysMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            internal override void SetResult(BrSnmpResult result)
            {
                // Entries sit under Mib.1, Mib.2 and so on, never under Mib itself, so the base
                // leaves Node null but still stores the result.
                base.SetResult(result);
                // A failed walk clears _values, which makes IsEvaluated false.
                _values = result.State == BrSnmpResult.SnmpState.Success ? result.Results.Select(r => Convert(r.Value)).ToList() : null;
            }

            /// <summary>
            /// Not reached through IsEvaluated, which is overridden below.
            /// </summary>
            protected override bool IsOfKind(BrAsn1Node node) => false;

            protected abstract T Convert(BrAsn1Node entry);

            /// <summary>
            /// True once the column was read, even when it has no entries.
            /// </summary>
            public override bool IsEvaluated() => _values != null;

            /// <summary>
            /// Null when the column was not read.
            /// </summary>
            public IEnumerable<T> GetValue() => _values;
        }

        public abstract class IntArraysMIBQueryObject : ArraysMIBQueryObject<int>
        {
            protected IntArraysMIBQueryObject(string oid, PredefinedOidType oidType) : base(oid, oidType) { }

            /// <summary>
            /// An entry that is not an INTEGER becomes 0.
            /// </summary>
            protected override int Convert(BrAsn1Node entry) => (entry as BrAsn1Integer)?.GetValue() ?? 0;
        }

        // Discovery: the five objects of the search request.
        public class OID_SerialNumber : StringMIBQueryObject { public OID_SerialNumber() : base(STANDARD + "43.5.1.1.17.1", PredefinedOidType.SerialNumber) { } }
        /// <summary>
        /// The full OID is 1.3.6.1.4.1.2435.99.1.0.
        /// </summary>
        public class OID_VendorID : StringMIBQueryObject { public OID_VendorID() : base(PRIVATE + "1.0", PredefinedOidType.VendorID) { } }
        public class OID_StatusDisplay : StringMIBQueryObject { public OID_StatusDisplay() : base(STANDARD + "43.16.5.1.2.1.1", PredefinedOidType.StatusDisplay) { } }
        public class OID_InterfaceMacAddress : ByteArraysMIBQueryObject { public OID_InterfaceMacAddress() : base(STANDARD + "2.2.1.6.1", PredefinedOidType.InterfaceMacAddress) { } }
        public class OID_ModelName : StringMIBQueryObject { public OID_ModelName() : base(STANDARD + "25.3.2.1.3.1", PredefinedOidType.ModelName) { } }

        // Device details.
        public class OID_NodeName : StringMIBQueryObject { public OID_NodeName() : base(STANDARD + "1.5.0", PredefinedOidType.NodeName) { } }
        public class OID_Location : StringMIBQueryObject { public OID_Location() : base(STANDARD + "1.6.0", PredefinedOidType.Location) { } }
        public class OID_VendorName : StringMIBQueryObject { public OID_VendorName() : base(PRIVATE + "2.0", PredefinedOidType.VendorName) { } }

        /// <summary>
        /// The IEEE 1284 device ID ("MFG:...;CMD:...;MDL:...;").
        /// </summary>
        public class OID_DeviceID : StringMIBQueryObject
        {
            /// <summary>
            /// The ID is read as a string from PRIVATE + "3.0".
            /// </summary>
            public OID_DeviceID() : base(PRIVATE + "3.0", PredefinedOidType.DeviceID) { }

            /// <summary>
            /// The MFG (or MANUFACTURER) field, or null when the ID lacks it.
            /// </summary>
            public string GetMFG()
            {
                // Example: "MFG: Maker ;MDL:X;" splits into fields. "MFG: Maker " splits at its
                // first colon only, and the key MFG matches, so the result is "Maker". A field
                // without a colon is skipped, and a null value gives null.
                return GetValue()?.Split(';')
                    .Select(f => f.Split(new[] { ':' }, 2))
                    .Where(f => f.Length == 2 && (f[0].Trim() == "MFG" || f[0].Trim() == "MANUFACTURER"))
                    .Select(f => f[1].Trim())
                    .FirstOrDefault();
            }
        }

        // MAC addresses of the wired, wireless and Wi-Fi Direct interfaces: 6 octets, empty when absent.
        public class OID_LanMac : ByteArraysMIBQueryObject { public OID_LanMac() : base(PRIVATE + "4.1.0", PredefinedOidType.LanMac) { } }
        public class OID_WlanMac : ByteArraysMIBQueryObject { public OID_WlanMac() : base(PRIVATE + "4.2.0", PredefinedOidType.WlanMac) { } }
        public class OID_WidiMac : ByteArraysMIBQueryObject { public OID_WidiMac() : base(PRIVATE + "4.3.0", PredefinedOidType.WidiMac) { } }

        /// <summary>
        /// The device kind, a BrPrinterModelType number.
        /// </summary>
        public class OID_PrintEngineType : IntegerMIBQueryObject { public OID_PrintEngineType() : base(PRIVATE + "5.0", PredefinedOidType.PrintEngineType) { } }
        /// <summary>
        /// Uses a full OID outside PRIVATE. It is read as an INTEGER where 1 means true.
        /// </summary>
        public class OID_ScanSupport : BooleanMIBQueryObject { public OID_ScanSupport() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.30.0", PredefinedOidType.ScanSupport) { } }
        public class OID_FaxSupport : BooleanMIBQueryObject { public OID_FaxSupport() : base("1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1.0", PredefinedOidType.FaxSupport) { } }

        // The device's web-services interface and what it offers.
        public class OID_PhoenixSupport : BooleanMIBQueryObject
        {
            /// <summary>
            /// Equals the INTEGER that BooleanMIBQueryObject reads as true, so GetValue() is true
            /// exactly when this value is reported.
            /// </summary>
            public const int Supported = 1;

            public OID_PhoenixSupport() : base(PRIVATE + "6.1.0", PredefinedOidType.PhoenixSupport) { }
        }

        public class OID_PhoenixVersion : IntegerMIBQueryObject { public OID_PhoenixVersion() : base(PRIVATE + "6.2.0", PredefinedOidType.PhoenixVersion) { } }
        public class OID_PhoenixEnabled : IntegerMIBQueryObject { public OID_PhoenixEnabled() : base(PRIVATE + "6.3.0", PredefinedOidType.PhoenixEnabled) { } }

        /// <summary>
        /// The capability numbers, paired by position with OID_PhoenixCapabilityStatus.
        /// </summary>
        public class OID_PhoenixCapabilityType : IntArraysMIBQueryObject
        {
            /// <summary>
            /// Capability numbers to look for in this column's GetValue. The entry at the same
            /// position in OID_PhoenixCapabilityStatus gives that capability's status.
            /// </summary>
            public const int DeviceInformation = 1;
            public const int RemoteCopy = 2;
            public const int PJLViaPhoenix = 5;
            public const int FirmwareUpdateViaPhoenix = 6;
            public const int MIBSetViaPhoenix = 11;

            /// <summary>
            /// A column, so EvaluateOIDs walks it with GETNEXT instead of a single GET.
            /// </summary>
            public OID_PhoenixCapabilityType() : base(PRIVATE + "6.4", PredefinedOidType.PhoenixCapabilityType) { }
        }

        public class OID_PhoenixCapabilityStatus : IntArraysMIBQueryObject
        {
            /// <summary>
            /// A status entry equal to this marks the capability at the same position as supported.
            /// </summary>
            public const int Supported = 1;

            /// <summary>
            /// Read in the same walk order as the type column, which keeps the two aligned by
            /// position.
            /// </summary>
            public OID_PhoenixCapabilityStatus() : base(PRIVATE + "6.5", PredefinedOidType.PhoenixCapabilityStatus) { }
        }

        /// <summary>
        /// A BooleanMIBQueryObject, so only the value 1 counts as supported.
        /// </summary>
        public class OID_PCAppWorkflowSupport : BooleanMIBQueryObject { public OID_PCAppWorkflowSupport() : base(PRIVATE + "7.0", PredefinedOidType.PCAppWorkflowSupport) { } }

        // Log collection and the cloud client; numbers as the wizard's BOC log service names them.
        public class OID_BOCSupport : IntegerMIBQueryObject { public OID_BOCSupport() : base("1.3.6.1.4.1.2435.2.4.3.2435.5.44.3.1.4.1", PredefinedOidType.BOCSupport) { } }
        /// <summary>
        /// Read as a raw integer; callers interpret the value.
        /// </summary>
        public class OID_BOCEnable : IntegerMIBQueryObject { public OID_BOCEnable() : base("1.3.6.1.4.1.2435.2.4.3.2435.5.44.3.1.5.1", PredefinedOidType.BOCEnable) { } }
        public class OID_BOCOPEEnable : IntegerMIBQueryObject { public OID_BOCOPEEnable() : base("1.3.6.1.4.1.2435.2.4.3.2435.5.44.4.0", PredefinedOidType.BOCOPEEnable) { } }
        public class OID_BrMySoraClientEnable : IntegerMIBQueryObject { public OID_BrMySoraClientEnable() : base("1.3.6.1.4.1.2435.2.4.3.2435.5.36.32.0", PredefinedOidType.BrMySoraClientEnable) { } }
        /// <summary>
        /// Unlike its neighbours, this object is numbered in the PRIVATE subtree.
        /// </summary>
        public class OID_BrMySoraClientStatus : IntegerMIBQueryObject { public OID_BrMySoraClientStatus() : base(PRIVATE + "8.0", PredefinedOidType.BrMySoraClientStatus) { } }

        /// <summary>
        /// The active interface: 1 wired, 2 wireless, 3 both.
        /// </summary>
        public class OID_BrMultiIfActiveIf : IntegerMIBQueryObject { public OID_BrMultiIfActiveIf() : base("1.3.6.1.4.1.2435.2.4.4.1240.1.2.0", PredefinedOidType.BrMultiIfActiveIf) { } }

        /// <summary>
        /// The number of panel buttons that can be registered; 0 when not supported.
        /// </summary>
        public class OID_ButtonRegistrationSupport : IntegerMIBQueryObject { public OID_ButtonRegistrationSupport() : base(PRIVATE + "9.0", PredefinedOidType.ButtonRegistrationSupport) { } }
        /// <summary>
        /// Read as a raw integer with a full OID outside PRIVATE.
        /// </summary>
        public class OID_BrZaldenoAuthPanelType : IntegerMIBQueryObject { public OID_BrZaldenoAuthPanelType() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.101.0", PredefinedOidType.BrZaldenoAuthPanelType) { } }
        /// <summary>
        /// Read as a raw integer from PRIVATE + "10.0".
        /// </summary>
        public class OID_SupportIPS : IntegerMIBQueryObject { public OID_SupportIPS() : base(PRIVATE + "10.0", PredefinedOidType.SupportIPS) { } }
    }
}
