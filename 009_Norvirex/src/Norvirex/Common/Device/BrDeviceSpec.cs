/*
 * Describes what a device can print as data contracts: paper sizes, trays, colour, duplex and page
 * description languages. VirtualDeviceInfo fills a BrDeviceSpec for a device that is not queried.
 * It takes the paper list from CreatetMediaSizeListFromPrinterSize, which keeps standard sizes
 * whose area is no larger than a given maximum. Areas come from the millimetre table in
 * BrDeviceMasterData. The static per-model tables in BrDeviceSpec are looked up by exact model
 * name. A name with no entry gives null for landscape media and constraints.
 */
using Norvirex.DataBuilder;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static Norvirex.Common.DeviceControl.BrOID;

namespace Norvirex.Common.Device
{
    /// <summary>
    /// A3 is value 0, so a default BrMediaSize is A3, not Unknown. UNSUPPORTED, Unknown and
    /// ICHIGO_FAMILY_MARUKYUU have no entry in the paper size table.
    /// </summary>
    public enum BrMediaSize
    {
        A3, A4, A5, A6, B4, B5, B6, C5, DL, LETTER, LEGAL, LEDGER, MONARCH, EXECUTIVE, POSTCARD, LEGAL2,
        JISB4, JISB5, JISB6, HAGAKI, OUFUKU_HAGAKI, JENVCHOU3, YOU4, LBAN, PHOTO_10x15cm, HALF_LETTER,
        ICHIGO_FAMILY_MARUKYUU, UNSUPPORTED, Unknown,
    }

    /// <summary>
    /// AutoTray and MPTray are second names for Auto and MP with the same values, not extra trays.
    /// </summary>
    public enum BrPaperFeedingTray { Auto, MP, Tray1, Tray2, Tray3, Tray4, Tray5, AutoTray = Auto, MPTray = MP }

    /// <summary>
    /// AutoTray and Default share Auto's value, so all three compare equal.
    /// </summary>
    public enum BrPaperEjectionTray { Auto, Internal, Mailbox1, Mailbox2, Mailbox3, Mailbox4, Mailbox5, Mailbox6, Stacker, AutoTray = Auto, Default = Auto }

    public enum BrLabelFormat { Point }

    public enum BrColorProcessing { BlackWhite, Grayscale, FullColor }

    public enum BrPrinterPDL { Unknown, BRScript3, Urf, Pclxl, LBP, PWGRaster, GeneralPurpose, InkjetModelSpecific }

    public enum BrDeviceModelType { Printer, CobraPrinter }

    public enum BrDeviceFunction { Print }

    public enum BrScannerModelType { Unknown }

    public enum BrVendor { Rendatix, FujiXerox, Lenovo, VendorAll }

    public static class ExtendVendor
    {
        /// <summary>The maker's own vendor and the vendors selling its devices under their names.</summary>
        public static List<BrVendor> VendorBrAndOems { get; } = new List<BrVendor> { BrVendor.Rendatix, BrVendor.FujiXerox, BrVendor.Lenovo };
    }

    /// <summary>
    /// Per-model paper limits: the sizes and media accepted by each input tray, each duplex case
    /// and borderless printing.
    /// </summary>
    [DataContract]
    public class BrPrintConstraint
    {
        public enum BrDuplexConstraintType { PCPrint, BorderlessPCPrint, CopyPrint }

        [DataContract]
        public class BrMediaConstraint
        {
            [DataMember] public List<BrMediaSize> SupportMediaSizes { get; set; }
            [DataMember] public List<BrPrintMediaType> SupportMediaTypes { get; set; }
        }

        /// <summary>
        /// These members have no initializers, so a new or deserialized constraint holds nulls
        /// until they are filled.
        /// </summary>
        [DataMember] public Dictionary<BrPaperFeedingTray, BrMediaConstraint> TrayConstraint { get; set; }
        [DataMember] public Dictionary<BrDuplexConstraintType, BrMediaConstraint> DuplexConstraint { get; set; }
        [DataMember] public BrMediaConstraint BorderlessConstraint { get; set; }
    }

    /// <summary>
    /// List members start empty on a new object. Deserialization skips initializers, so a stored
    /// spec that lacks a member comes back with null there.
    /// </summary>
    [DataContract]
    public class BrPrinterSpec
    {
        [DataMember] public BrPrinterModelType PrinterType { get; set; } = BrPrinterModelType.UNKNOWN;
        [DataMember] public List<BrMediaSize> SupportMedia { get; set; } = new List<BrMediaSize>();
        [DataMember] public List<BrMediaSize> SupportLandscapeMedia { get; set; } = new List<BrMediaSize>();
        [DataMember] public List<BrColorProcessing> SupportPrintColor { get; set; } = new List<BrColorProcessing>();
        [DataMember] public bool SupportPrintDuplex { get; set; }
        [DataMember] public bool SupportCopyPrint { get; set; }
        [DataMember] public bool SupportLabelPrint { get; set; }
        [DataMember] public bool PrinterPageRotateCommandSuppress { get; set; }
        [DataMember] public OID_PrintIPrintInfo.BRJPCInfo BRJPCSpec { get; set; }
        [DataMember] public List<BrPaperEjectionTray> OutputTrays { get; set; } = new List<BrPaperEjectionTray>();
        [DataMember] public List<BrPaperFeedingTray> InputTrays { get; set; } = new List<BrPaperFeedingTray>();
        [DataMember] public List<BrLabelFormat> LabelPrintFormats { get; set; } = new List<BrLabelFormat>();
        [DataMember] public BrPrintConstraint Constraint { get; set; }
        /// <summary>
        /// A set, so adding a PDL twice keeps one entry. DefaultPDLType is Unknown (0) until it is
        /// set.
        /// </summary>
        [DataMember] public HashSet<BrPrinterPDL> SupportPDLTypes { get; set; } = new HashSet<BrPrinterPDL>();
        [DataMember] public BrPrinterPDL DefaultPDLType { get; set; }

        /// <summary>
        /// The standard sizes up to maxSize (by paper area) that a printer of this kind feeds:
        /// ink printers also take the photo and postcard sizes.
        /// </summary>
        public static List<BrMediaSize> CreatetMediaSizeListFromPrinterSize(BrPrinterModelType type, BrMediaSize maxSize, object options)
        {
            // The result keeps this order, with the ink-only sizes appended after these twelve.
            var sizes = new List<BrMediaSize> { BrMediaSize.A3, BrMediaSize.LEDGER, BrMediaSize.B4, BrMediaSize.JISB4, BrMediaSize.LEGAL,
                BrMediaSize.LEGAL2, BrMediaSize.A4, BrMediaSize.LETTER, BrMediaSize.EXECUTIVE, BrMediaSize.B5, BrMediaSize.JISB5, BrMediaSize.A5 };
            // Only CobraInk adds the five small photo and postcard sizes. Every other type,
            // CobraLaser included, is limited to the twelve above.
            if (type == BrPrinterModelType.CobraInk)
            {
                sizes.AddRange(new[] { BrMediaSize.A6, BrMediaSize.PHOTO_10x15cm, BrMediaSize.LBAN, BrMediaSize.HAGAKI, BrMediaSize.POSTCARD });
            }
            // The test compares areas (width times height), not each side. With maxSize A4 (210 ×
            // 297 = 62370 mm²), LETTER (215.9 × 279.4 ≈ 60322) is kept though it is wider, and
            // LEGAL (215.9 × 355.6 ≈ 76774) is dropped. maxSize must be a key of PaperSizes, or
            // this indexer throws KeyNotFoundException.
            var max = BrDeviceMasterData.BrPaper.PaperSizes[maxSize];
            // Every candidate has an entry in PaperSizes, so only maxSize can miss. The size equal
            // to maxSize stays, because the test is <=.
            return sizes.FindAll(s => BrDeviceMasterData.BrPaper.PaperSizes[s].Width * BrDeviceMasterData.BrPaper.PaperSizes[s].Height <= max.Width * max.Height);
        }
    }

    /// <summary>
    /// Ties a device kind to its printer capabilities. PrinterSpec starts as a fresh BrPrinterSpec
    /// and ScannerSpec as null.
    /// </summary>
    [DataContract]
    public class BrDeviceSpec
    {
        [DataMember] public BrDeviceModelType DeviceType { get; set; }
        [DataMember] public object ScannerSpec { get; set; }
        [DataMember] public BrPrinterSpec PrinterSpec { get; set; } = new BrPrinterSpec();

        /// <summary>
        /// Model-specific data (EWS, landscape papers, print constraints) kept by model name; a
        /// model not listed has none and the device's own answers are used.
        /// </summary>
        private static readonly HashSet<string> ModelsWithoutEWS = new HashSet<string>();
        /// <summary>
        /// All three tables use the default case-sensitive string comparer, so a model name must
        /// match exactly.
        /// </summary>
        private static readonly Dictionary<string, List<BrMediaSize>> LandscapeMedia = new Dictionary<string, List<BrMediaSize>>();
        private static readonly Dictionary<string, BrPrintConstraint> PrintConstraints = new Dictionary<string, BrPrintConstraint>();

        /// <summary>True when the model has an embedded web server (its panel reachable over the network).</summary>
        public static bool HasEWS(string modelName) => !string.IsNullOrEmpty(modelName) && !ModelsWithoutEWS.Contains(modelName);

        /// <summary>Cobra models carry their engine name in the model name.</summary>
        public static bool IsCobraDevice(string modelName) => modelName?.IndexOf("Cobra", System.StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Returns a copy, so a caller can change the list without altering the shared table. A
        /// null or unlisted name gives null, not an empty list.
        /// </summary>
        public static List<BrMediaSize> GetSupportLandscapeMedia(string modelName) =>
            modelName != null && LandscapeMedia.TryGetValue(modelName, out var list) ? new List<BrMediaSize>(list) : null;

        /// <summary>
        /// Gives the same answer as GetSupportLandscapeMedia for every name.
        /// </summary>
        public static List<BrMediaSize> GetSupportLandscapeMediaForOnlyUSB(string modelName) => GetSupportLandscapeMedia(modelName);

        /// <summary>
        /// Unlike the landscape lookup, this returns the stored object itself. A caller's changes
        /// are seen by every later lookup for that model.
        /// </summary>
        public static BrPrintConstraint GetDevicePrintConstraint(string modelName) =>
            modelName != null && PrintConstraints.TryGetValue(modelName, out var c) ? c : null;

        /// <summary>A spec for a device that is not asked: the papers up to media, colour, no duplex.</summary>
        public static BrDeviceSpec VirtualDeviceInfo(List<BrDeviceFunction> functions, BrPrinterModelType type, BrScannerModelType scanner, BrMediaSize media)
        {
            // The result is always a Printer with BlackWhite and FullColor as its colours and URF
            // as its only and default PDL. SupportPrintDuplex stays false.
            var spec = new BrDeviceSpec { DeviceType = BrDeviceModelType.Printer };
            spec.PrinterSpec.PrinterType = type;
            // UNSUPPORTED is caught first because it has no paper size entry. Unknown and
            // ICHIGO_FAMILY_MARUKYUU are not caught and reach the lookup. For example, CobraInk
            // with A4 gives A4, LETTER, EXECUTIVE, B5, JISB5 and A5, then A6, PHOTO_10x15cm, LBAN,
            // HAGAKI and POSTCARD.
            spec.PrinterSpec.SupportMedia = media == BrMediaSize.UNSUPPORTED ? new List<BrMediaSize>()
                : BrPrinterSpec.CreatetMediaSizeListFromPrinterSize(type, media, null);
            spec.PrinterSpec.SupportPrintColor = new List<BrColorProcessing> { BrColorProcessing.BlackWhite, BrColorProcessing.FullColor };
            spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
            // This adds to the empty set from BrPrinterSpec's initializer, so Urf ends up as the
            // only entry.
            spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.Urf);
            return spec;
        }
    }

    /// <summary>
    /// Fixed reference data shared by the spec builders above.
    /// </summary>
    public static class BrDeviceMasterData
    {
        /// <summary>Paper sizes in millimetres (ISO 216/269, JIS P 0138, ANSI).</summary>
        public class BrPaper
        {
            /// <summary>
            /// Width is the shorter side in every entry except OUFUKU_HAGAKI (200 × 148). The area
            /// test only multiplies the two, so orientation does not change its result.
            /// </summary>
            public double Width { get; }
            public double Height { get; }

            public BrPaper(double width, double height) { Width = width; Height = height; }

            /// <summary>
            /// PHOTO_10x15cm and POSTCARD have identical dimensions. Looking up a size without an
            /// entry, such as UNSUPPORTED, throws.
            /// </summary>
            public static Dictionary<BrMediaSize, BrPaper> PaperSizes { get; } = new Dictionary<BrMediaSize, BrPaper>
            {
                { BrMediaSize.A3, new BrPaper(297, 420) }, { BrMediaSize.A4, new BrPaper(210, 297) },
                { BrMediaSize.A5, new BrPaper(148, 210) }, { BrMediaSize.A6, new BrPaper(105, 148) },
                { BrMediaSize.B4, new BrPaper(250, 353) }, { BrMediaSize.B5, new BrPaper(176, 250) },
                { BrMediaSize.B6, new BrPaper(125, 176) }, { BrMediaSize.C5, new BrPaper(162, 229) },
                { BrMediaSize.DL, new BrPaper(110, 220) }, { BrMediaSize.LETTER, new BrPaper(215.9, 279.4) },
                { BrMediaSize.LEGAL, new BrPaper(215.9, 355.6) }, { BrMediaSize.LEDGER, new BrPaper(279.4, 431.8) },
                { BrMediaSize.MONARCH, new BrPaper(98.4, 190.5) }, { BrMediaSize.EXECUTIVE, new BrPaper(184.2, 266.7) },
                { BrMediaSize.POSTCARD, new BrPaper(101.6, 152.4) }, { BrMediaSize.LEGAL2, new BrPaper(215.9, 330.2) },
                { BrMediaSize.JISB4, new BrPaper(257, 364) }, { BrMediaSize.JISB5, new BrPaper(182, 257) },
                { BrMediaSize.JISB6, new BrPaper(128, 182) }, { BrMediaSize.HAGAKI, new BrPaper(100, 148) },
                { BrMediaSize.OUFUKU_HAGAKI, new BrPaper(200, 148) }, { BrMediaSize.JENVCHOU3, new BrPaper(120, 235) },
                { BrMediaSize.YOU4, new BrPaper(105, 235) }, { BrMediaSize.LBAN, new BrPaper(89, 127) },
                { BrMediaSize.PHOTO_10x15cm, new BrPaper(101.6, 152.4) }, { BrMediaSize.HALF_LETTER, new BrPaper(139.7, 215.9) },
            };
        }
    }
}
