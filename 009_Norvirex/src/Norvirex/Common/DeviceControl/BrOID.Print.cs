/*
 * Declares the print-related objects of the device's private MIB tree. Each is a query object
 * bound to an OID under PRINT and a PredefinedOidType, with its value type taken from its base
 * class. Only OID_PrintIPrintInfo has structured content. GetBRJPCInfo hands its byte value to
 * BRJPCInfo.Parse, which walks the id, length and data blocks into quality and media pairs and a
 * panel type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// The printing capabilities a device reports.
    /// </summary>
    public partial class BrOID
    {
        /// <summary>
        /// Each OID below is PRIVATE, then "11.", then a scalar index ending in .0. For example,
        /// PRINT + "1.0" is PRIVATE + "11.1.0".
        /// </summary>
        private const string PRINT = PRIVATE + "11.";

        /// <summary>
        /// These classes only fix the OID and its PredefinedOidType. Reading and converting the
        /// value is left to the Boolean, String, Integer or byte-array base class.
        /// </summary>
        public class OID_PrintDuplex : BooleanMIBQueryObject { public OID_PrintDuplex() : base(PRINT + "1.0", PredefinedOidType.PrintDuplex) { } }
        public class OID_PrintColor : BooleanMIBQueryObject { public OID_PrintColor() : base(PRINT + "2.0", PredefinedOidType.PrintColor) { } }
        public class OID_PrintPSSupport : BooleanMIBQueryObject { public OID_PrintPSSupport() : base(PRINT + "3.0", PredefinedOidType.PrintPSSupport) { } }
        public class OID_PrintBrCommonPDLSupport : BooleanMIBQueryObject { public OID_PrintBrCommonPDLSupport() : base(PRINT + "4.0", PredefinedOidType.PrintBrCommonPDLSupport) { } }
        public class OID_PrintBrCommonPDLAutoRotate : BooleanMIBQueryObject { public OID_PrintBrCommonPDLAutoRotate() : base(PRINT + "5.0", PredefinedOidType.PrintBrCommonPDLAutoRotate) { } }
        public class OID_PrintHBPSupport : BooleanMIBQueryObject { public OID_PrintHBPSupport() : base(PRINT + "6.0", PredefinedOidType.PrintHBPSupport) { } }
        public class OID_PrintCopyPrintSupport : BooleanMIBQueryObject { public OID_PrintCopyPrintSupport() : base(PRINT + "7.0", PredefinedOidType.PrintCopyPrintSupport) { } }
        public class OID_PrinterPageRotateCommandSuppress : BooleanMIBQueryObject { public OID_PrinterPageRotateCommandSuppress() : base(PRINT + "8.0", PredefinedOidType.PrinterPageRotateCommandSuppress) { } }
        public class OID_FirmwareRomSubVersion : StringMIBQueryObject { public OID_FirmwareRomSubVersion() : base(PRINT + "9.0", PredefinedOidType.FirmwareRomSubVersion) { } }
        public class OID_CapablityLandscapePaperCount : IntegerMIBQueryObject { public OID_CapablityLandscapePaperCount() : base(PRINT + "10.0", PredefinedOidType.CapablityLandscapePaperCount) { } }

        /// <summary>
        /// The device's print-quality table (BRJPC), one OCTET STRING of blocks.
        /// </summary>
        public class OID_PrintIPrintInfo : ByteArraysMIBQueryObject
        {
            public OID_PrintIPrintInfo() : base(PRINT + "11.0", PredefinedOidType.PrintIPrintInfo) { }

            /// <summary>
            /// Parses again on every call rather than caching. If GetValue gives null, the result
            /// is null.
            /// </summary>
            public BRJPCInfo GetBRJPCInfo() => BRJPCInfo.Parse(GetValue());

            /// <summary>
            /// Blocks of "id, length, data": id 1 the quality/media pairs for JPEG, id 2 those for
            /// PWG raster (two octets a pair: QualityType, MediaType), id 17 the panel type (one
            /// octet, PanelType); other ids are skipped.
            /// </summary>
            public class BRJPCInfo
            {
                /// <summary>
                /// None is 0 and Unknown is 1. A panel octet of 0 therefore reads as None, while
                /// data with no id 17 block leaves ID17 at Unknown.
                /// </summary>
                public enum PanelType { None, Unknown, Monochrome, Color }

                /// <summary>
                /// Octets are cast straight to these enums with no range check. An octet past the
                /// last member, such as 5, becomes an unnamed enum value.
                /// </summary>
                public enum QualityType { Normal, High, Economy }

                public enum MediaType { PlainPaper, InkjetPaper, CoatedPaper, Label }

                public class QualityInfo
                {
                    public QualityType Quality { get; set; }

                    public MediaType Media { get; set; }
                }

                /// <summary>
                /// Pairs accumulate across blocks, so two id 1 blocks both append to this one list.
                /// </summary>
                public List<QualityInfo> ID1 { get; } = new List<QualityInfo>();

                public List<QualityInfo> ID2 { get; } = new List<QualityInfo>();

                public PanelType ID17 { get; private set; } = PanelType.Unknown;

                /// <summary>
                /// Null for null or truncated data.
                /// </summary>
                public static BRJPCInfo Parse(byte[] data)
                {
                    if (data == null)
                    {
                        return null;
                    }
                    var info = new BRJPCInfo();
                    // pos always lands on a block header. Each pass consumes the two header octets
                    // plus the declared length.
                    for (int pos = 0; pos < data.Length;)
                    {
                        // Rejects a header cut off at the end, or a declared length that runs past
                        // the data. Blocks already read are discarded, because the whole result is
                        // then null.
                        if (pos + 2 > data.Length || pos + 2 + data[pos + 1] > data.Length)
                        {
                            return null;
                        }
                        byte id = data[pos];
                        // For example, data 01 04 00 00 01 02 11 01 03 gives ID1 pairs (Normal,
                        // PlainPaper) and (High, CoatedPaper), then ID17 = Color.
                        var block = data.Skip(pos + 2).Take(data[pos + 1]).ToArray();
                        pos += 2 + block.Length;
                        if (id == 1 || id == 2)
                        {
                            // An odd block length leaves its last octet unpaired and ignored,
                            // since block.Length / 2 rounds down.
                            var pairs = Enumerable.Range(0, block.Length / 2)
                                .Select(i => new QualityInfo { Quality = (QualityType)block[i * 2], Media = (MediaType)block[i * 2 + 1] });
                            (id == 1 ? info.ID1 : info.ID2).AddRange(pairs);
                        }
                        else if (id == 17 && block.Length > 0)
                        {
                            // Only the first octet counts. A later id 17 block overwrites an
                            // earlier one, and an empty one leaves the value unchanged.
                            info.ID17 = (PanelType)block[0];
                        }
                    }
                    // Empty data gives an info with no pairs and ID17 at Unknown, not null.
                    return info;
                }
            }
        }
    }
}
