/*
 * Defines the option enums for a print job and BrPrintParameters, a set of public fields the
 * builders read. Two small immutable types hold resolution and custom scaling, and the JPEG
 * constraint wraps a BRJPCInfo from OID_PrintIPrintInfo. Nothing here checks values or sets
 * defaults beyond the language's own.
 */
using Norvirex.Common.Device;
using static Norvirex.Common.DeviceControl.BrOID;

namespace Norvirex.DataBuilder
{
    public enum BrPrintMediaType { PlainPaper, GlossyPaper, InkjetPaper, PrintableLabel, BrPhotoPaper, Envelope, Unknown }
    public enum BrDuplex { OneSide, FlipLongEdge, FlipShortEdge }
    public enum BrPrintOrientation { Portrait, Landscape, Auto }
    public enum BrPrintScale { Origin, Fit, Uniform, Fill, Custom }
    public enum BrPrintOutputQuality { Document, Draft, Photo, High, Eco, Normal }
    /// <summary>
    /// WithMargin is the same value as Normal, so the two compare equal and can be used
    /// interchangeably.
    /// </summary>
    public enum BrPrintMargin { Borderless, Normal, WithMargin = Normal }
    public enum BrContentType { Normal }
    public enum BrPrintCollate { Collate, NoCollate }
    public enum BrPrintColorMatching { None, ForCopy }
    public enum BrHorizontalAlignment { Left, Center, Right, Auto }
    public enum BrVerticalAlignment { Top, Middle, Bottom, Auto }
    public enum BrPrintLayout { Layout_1in1, Layout_2in1, Layout_4in1, Layout_9in1, Layout_16in1 }
    public enum BrPrintLayoutDirection { RightThenBottom, LeftThenBottom, BottomThenRight, BottomThenLeft }

    public class BrResolution
    {
        public int X { get; }
        public int Y { get; }
        /// <summary>
        /// Stores both values as given, with no range check; neither can change after construction.
        /// </summary>
        public BrResolution(int x, int y) { X = x; Y = y; }
    }

    public class BrPrintCustomScaling
    {
        public double XScaling { get; }
        public double YScaling { get; }
        public BrHorizontalAlignment HorizontalAlignment { get; }
        public BrVerticalAlignment VerticalAlignment { get; }

        /// <summary>
        /// Stores the factors and alignments as given; nothing here rejects zero or negative
        /// scaling.
        /// </summary>
        public BrPrintCustomScaling(double xScaling, double yScaling, BrHorizontalAlignment hAlign, BrVerticalAlignment vAlign)
        {
            XScaling = xScaling; YScaling = yScaling; HorizontalAlignment = hAlign; VerticalAlignment = vAlign;
        }
    }

    public class BrPDLJpegBuilder
    {
        /// <summary>The quality/media pairs the device's JPEG print path takes (BRJPC block ID1).</summary>
        public class BrPDLJpegParametersConstraint
        {
            public OID_PrintIPrintInfo.BRJPCInfo Info { get; }
            /// <summary>
            /// Keeps the given reference as is; with no check, it may be null.
            /// </summary>
            public BrPDLJpegParametersConstraint(OID_PrintIPrintInfo.BRJPCInfo info) { Info = info; }
        }
    }

    /// <summary>The settings of one print job as the page and PDL builders take them.</summary>
    public class BrPrintParameters
    {
        /// <summary>
        /// Plain fields without defaults. Enum fields start at their zero member, which for the
        /// enums declared here is the first one listed, such as PlainPaper and OneSide. copyCount
        /// starts at 0, both bools at false, and resolution, customScaling and constraint at null
        /// until set.
        /// </summary>
        public BrMediaSize paperSize;
        public BrPrintMediaType mediaType;
        public BrDuplex duplex;
        public BrColorProcessing color;
        public BrPrintOrientation orientation;
        public BrPrintOrientation pageOrientation;
        public BrPrintScale scale;
        public BrPrintOutputQuality quality;
        public BrResolution resolution;
        public BrPrintMargin margin;
        public BrContentType printContent;
        public int copyCount;
        public BrPrintCollate collate;
        public BrPrintColorMatching colorMatching;
        public BrPrintCustomScaling customScaling;
        public BrPrintLayout layout;
        public BrPrintLayoutDirection layoutDirection;
        public BrPDLJpegBuilder.BrPDLJpegParametersConstraint constraint;
        public BrPaperFeedingTray inputTray;
        public BrPaperEjectionTray outputTray;
        public bool useStandardTrayWhenFull;
        public bool labelSlowDryingPrint;
        public BrPrinterPDL encoding;
    }
}
