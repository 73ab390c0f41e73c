/*
 * Typed readers for the print capability objects under the PRINT prefix. Papers, feeding trays,
 * ejection trays and label formats come as one octet string of comma-separated names, which
 * NameListMIBQueryObject splits and each subclass converts, to strings or, ignoring case, to an
 * enum. Label print support is an integer read as a flag. Landscape papers come two ways: a name
 * column cut to a known count, and per-index integer objects built from that count and later
 * mapped to BrMediaSize.
 */
using Norvirex.Common.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// The print objects that hold lists: papers, trays and label formats as comma-separated
    /// names, landscape papers as a table column.
    /// </summary>
    public partial class BrOID
    {
        public abstract class NameListMIBQueryObject<T> : MIBQueryObject
        {
            protected NameListMIBQueryObject(string oid) : base(oid, PredefinedOidType.Undefined) { }

            protected override bool IsOfKind(BrAsn1Node node) => node is BrAsn1OctetString;

            /// <summary>
            /// Because the whole chain is null-conditional, a node that is not an octet string
            /// gives null. Empty entries are dropped and each name is trimmed before convert, so
            /// "A4, LETTER,," gives A4 and LETTER.
            /// </summary>
            protected List<T> GetList(Func<string, T> convert) => (Node as BrAsn1OctetString)?.GetStringValue()
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => convert(s.Trim())).ToList();
        }

        public class OID_PrintPapersSupport : NameListMIBQueryObject<string>
        {
            public OID_PrintPapersSupport() : base(PRINT + "12.0") { }
            public List<string> GetValue() => GetList(s => s);
        }

        public class OID_PrintPaperFeedingTraysSupport : NameListMIBQueryObject<BrPaperFeedingTray>
        {
            public OID_PrintPaperFeedingTraysSupport() : base(PRINT + "13.0") { }
            /// <summary>
            /// Enum.Parse ignores case but throws on a name the enum lacks, so one unknown tray
            /// name fails the whole list.
            /// </summary>
            public List<BrPaperFeedingTray> GetValue() => GetList(s => (BrPaperFeedingTray)Enum.Parse(typeof(BrPaperFeedingTray), s, true));
        }

        public class OID_PrintPaperEjectionTray : NameListMIBQueryObject<BrPaperEjectionTray>
        {
            public OID_PrintPaperEjectionTray() : base(PRINT + "14.0") { }
            public List<BrPaperEjectionTray> GetValue() => GetList(s => (BrPaperEjectionTray)Enum.Parse(typeof(BrPaperEjectionTray), s, true));
        }

        public class OID_PrintLabelPrintFormat : NameListMIBQueryObject<BrLabelFormat>
        {
            public OID_PrintLabelPrintFormat() : base(PRINT + "16.0") { }
            public List<BrLabelFormat> GetFormat() => GetList(s => (BrLabelFormat)Enum.Parse(typeof(BrLabelFormat), s, true));
        }

        public class OID_PrintLabelPrintSupport : IntegerMIBQueryObject
        {
            public OID_PrintLabelPrintSupport() : base(PRINT + "15.0", PredefinedOidType.Undefined) { }
            /// <summary>
            /// Only the value 1 means supported; any other value gives false.
            /// </summary>
            public bool GetIsSupport() => GetValue() == 1;
        }

        /// <summary>The names of the papers printable in landscape: column .17.N, N = 1..count.</summary>
        public class OID_CapablityLandscapePaperName : ArraysMIBQueryObject<string>
        {
            private readonly int _count;
            public OID_CapablityLandscapePaperName(int count) : base(PRINT + "17", PredefinedOidType.Undefined) { _count = count; }
            protected override string Convert(BrAsn1Node entry) => (entry as BrAsn1OctetString)?.GetStringValue();
            /// <summary>
            /// Keeps at most _count names and maps each one, ignoring case, to BrMediaSize. A name
            /// the enum lacks becomes UNSUPPORTED, and a null array gives null.
            /// </summary>
            public List<BrMediaSize> GetMediaSizes() => GetValue()?.Take(_count)
                .Select(n => Enum.TryParse(n, true, out BrMediaSize size) ? size : BrMediaSize.UNSUPPORTED).ToList();
        }

        /// <summary>The landscape papers as BrMediaSize numbers: one object .18.N per entry, N = 1..count.</summary>
        public class OID_CapablityLandscapePaperIndex
        {
            public class Entry : IntegerMIBQueryObject
            {
                public Entry(int index) : base(PRINT + "18." + index, PredefinedOidType.Undefined) { }
            }

            public List<Entry> Entries { get; }

            public OID_CapablityLandscapePaperIndex(int count)
            {
                // Builds one object per index starting from 1, so count 3 gives .18.1, .18.2 and
                // .18.3; a zero or negative count gives an empty list.
                Entries = Enumerable.Range(1, Math.Max(count, 0)).Select(i => new Entry(i)).ToList();
            }

            /// <summary>
            /// Values with no BrMediaSize member are dropped rather than failing, so the result can
            /// be shorter than the input.
            /// </summary>
            public static List<BrMediaSize> ConvertIndexToMediaSize(List<int> indexes) =>
                indexes.Where(i => Enum.IsDefined(typeof(BrMediaSize), i)).Select(i => (BrMediaSize)i).ToList();
        }
    }
}
