/*
 * Translates between the kit's print settings and the device layer's Br types, and discovers what
 * a network or USB printer supports. Network discovery reads MIB values through a PrintMibGetter,
 * while USB discovery asks the printer over PJL and then reads PML values. Both fill a
 * BrDeviceSpec and pick a default PDL from what the device reports. SpecToCapabilities turns that
 * spec into the PrintCapabilities offered to callers, and GetBrPrintParameters maps a PrintTicket
 * back into BrPrintParameters, rejecting settings it cannot express. PML reads go through
 * PMLGetValues, whose static semaphore lets only one exchange run at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using Norvirex.AppDevKit.Common;
using Norvirex.Common;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using Norvirex.Connection;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.DataBuilder;
using Norvirex.Environment;
using Norvirex.IO;
using Norvirex.Platform.Win32;
using System.Threading;
using System.Collections.Concurrent;

namespace Norvirex.AppDevKit.Print
{
    public static partial class SynoVexPrintUtils
    {
        /// <summary>
        /// Result of GetPrinterInfoFromPML. BRJPCInfo stays null unless the device returned a byte
        /// array for that OID, and SupportLandscapePapers starts as an empty list.
        /// </summary>
        public class PrinterPMLInfo
        {
            public OID_PrintIPrintInfo.BRJPCInfo BRJPCInfo { get; set; } = null;
            public List<BrMediaSize> SupportLandscapePapers { get; set; } = new List<BrMediaSize>();
        }

        /// <summary>
        /// Copies a device constraint into the kit's form; null input gives null. Tray or duplex
        /// tables that are null or empty leave the matching property unset. Each source key must
        /// convert to a distinct target key because Dictionary.Add throws on a repeat, and every
        /// tray outside the mapped set becomes DefaultTray.
        /// </summary>
        private static PrintConstraint ConvertToPrintConstraint(BrPrintConstraint con)
        {
            PrintConstraint retVal = null;

            if (con is not null)
            {
                retVal = new PrintConstraint();

                if (con.TrayConstraint is not null && con.TrayConstraint.Count > 0)
                {
                    retVal.TrayConstraint = new Dictionary<PrintInputTray, PrintConstraint.MediaConstraint>();
                    foreach (var pair in con.TrayConstraint)
                    {
                        retVal.TrayConstraint.Add(ConvertToPrintInputTray(pair.Key), ConvertToMediaConstraint(pair.Value));
                    }
                }

                if (con.DuplexConstraint is not null && con.DuplexConstraint.Count > 0)
                {
                    retVal.DuplexConstraint = new Dictionary<PrintConstraint.DuplexConstraintType, PrintConstraint.MediaConstraint>();
                    foreach (var pair in con.DuplexConstraint)
                    {
                        retVal.DuplexConstraint.Add(ConvertToDuplexConstraintType(pair.Key), ConvertToMediaConstraint(pair.Value));
                    }
                }

                if (con.BorderlessConstraint is not null)
                {
                    retVal.BorderlessConstraint = ConvertToMediaConstraint(con.BorderlessConstraint);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Null input gives null, and a null source list leaves its property unset. Conversion can
        /// collapse different sources into one value, so each result is added only once. For
        /// example, [A4, UNSUPPORTED] becomes [A4], because unmapped sizes fall back to A4 in
        /// ConvertToMediaSize.
        /// </summary>
        private static PrintConstraint.MediaConstraint ConvertToMediaConstraint(BrPrintConstraint.BrMediaConstraint m)
        {
            PrintConstraint.MediaConstraint retVal = null;

            if (m is not null)
            {
                retVal = new PrintConstraint.MediaConstraint();
                if (m.SupportMediaSizes is not null)
                {
                    retVal.SupportMediaSizes = new List<MediaSize>();
                    foreach (var media in m.SupportMediaSizes)
                    {
                        MediaSize size = ConvertToMediaSize(media);
                        if (!retVal.SupportMediaSizes.Contains(size))
                        {
                            retVal.SupportMediaSizes.Add(size);
                        }
                    }
                }

                if (m.SupportMediaTypes is not null)
                {
                    retVal.SupportMediaTypes = new List<PrintMediaType>();
                    foreach (var media in m.SupportMediaTypes)
                    {
                        PrintMediaType type = ConvertToPrintMediaType(media);
                        if (!retVal.SupportMediaTypes.Contains(type))
                        {
                            retVal.SupportMediaTypes.Add(type);
                        }
                    }
                }
            }

            return retVal;
        }

        private static PrintInputTray ConvertToPrintInputTray(BrPaperFeedingTray tray)
        {
            // Trays other than the seven listed below are reported as DefaultTray.
            PrintInputTray retVal = PrintInputTray.DefaultTray;

            switch (tray)
            {
                case BrPaperFeedingTray.AutoTray:
                    retVal = PrintInputTray.AutoTray;
                    break;

                case BrPaperFeedingTray.MPTray:
                    retVal = PrintInputTray.MPTray;
                    break;

                case BrPaperFeedingTray.Tray1:
                    retVal = PrintInputTray.Tray1;
                    break;

                case BrPaperFeedingTray.Tray2:
                    retVal = PrintInputTray.Tray2;
                    break;

                case BrPaperFeedingTray.Tray3:
                    retVal = PrintInputTray.Tray3;
                    break;

                case BrPaperFeedingTray.Tray4:
                    retVal = PrintInputTray.Tray4;
                    break;

                case BrPaperFeedingTray.Tray5:
                    retVal = PrintInputTray.Tray5;
                    break;


            }

            return retVal;
        }

        private static PrintConstraint.DuplexConstraintType ConvertToDuplexConstraintType(BrPrintConstraint.BrDuplexConstraintType d)
        {
            // Duplex kinds not listed below fall back to PCPrint.
            PrintConstraint.DuplexConstraintType retVal = PrintConstraint.DuplexConstraintType.PCPrint;

            switch (d)
            {
                case BrPrintConstraint.BrDuplexConstraintType.PCPrint:
                    retVal = PrintConstraint.DuplexConstraintType.PCPrint;
                    break;

                case BrPrintConstraint.BrDuplexConstraintType.BorderlessPCPrint:
                    retVal = PrintConstraint.DuplexConstraintType.BorderlessPCPrint;
                    break;

                case BrPrintConstraint.BrDuplexConstraintType.CopyPrint:
                    retVal = PrintConstraint.DuplexConstraintType.CopyPrint;
                    break;
            }

            return retVal;
        }

        private static PrintMediaType ConvertToPrintMediaType(BrPrintMediaType m)
        {
            // Unlisted types, BrPrintMediaType.Envelope among them, come back as PlainPaper.
            // BrPhotoPaper keeps its own value here even though ToBrPrintMediaType sends it to the
            // device as GlossyPaper.
            PrintMediaType retVal = PrintMediaType.PlainPaper;

            switch (m)
            {
                case BrPrintMediaType.PlainPaper:
                    retVal = PrintMediaType.PlainPaper;
                    break;

                case BrPrintMediaType.GlossyPaper:
                    retVal = PrintMediaType.GlossyPaper;
                    break;

                case BrPrintMediaType.InkjetPaper:
                    retVal = PrintMediaType.InkjetPaper;
                    break;

                case BrPrintMediaType.PrintableLabel:
                    retVal = PrintMediaType.PrintableLabel;
                    break;

                case BrPrintMediaType.BrPhotoPaper:
                    retVal = PrintMediaType.BrPhotoPaper;
                    break;
            }

            return retVal;
        }

        private static MediaSize ConvertToMediaSize(BrMediaSize m)
        {
            // Sizes with no case below, such as DL, OUFUKU_HAGAKI or UNSUPPORTED, become A4 rather
            // than failing. Several names change on the way: C5 becomes INK_C5, POSTCARD becomes
            // Index_4x6, PHOTO_10x15cm becomes BrQuarterLetter and LBAN becomes Photo_L.
            // ToBrMediaSize reverses these pairs.
            MediaSize retVal = MediaSize.A4;

            switch (m)
            {
                case BrMediaSize.A3:
                    retVal = MediaSize.A3;
                    break;

                case BrMediaSize.A4:
                    retVal = MediaSize.A4;
                    break;

                case BrMediaSize.A5:
                    retVal = MediaSize.A5;
                    break;

                case BrMediaSize.A6:
                    retVal = MediaSize.A6;
                    break;

                case BrMediaSize.B4:
                    retVal = MediaSize.B4;
                    break;

                case BrMediaSize.B5:
                    retVal = MediaSize.B5;
                    break;

                case BrMediaSize.B6:
                    retVal = MediaSize.B6;
                    break;

                case BrMediaSize.C5:
                    retVal = MediaSize.INK_C5;
                    break;

                case BrMediaSize.LETTER:
                    retVal = MediaSize.Letter;
                    break;

                case BrMediaSize.LEGAL:
                    retVal = MediaSize.Legal;
                    break;

                case BrMediaSize.LEDGER:
                    retVal = MediaSize.Ledger;
                    break;

                case BrMediaSize.MONARCH:
                    retVal = MediaSize.Monarch;
                    break;

                case BrMediaSize.EXECUTIVE:
                    retVal = MediaSize.Executive;
                    break;

                case BrMediaSize.POSTCARD:
                    retVal = MediaSize.Index_4x6;
                    break;

                case BrMediaSize.LEGAL2:
                    retVal = MediaSize.Legal2;
                    break;

                case BrMediaSize.JISB4:
                    retVal = MediaSize.JISB4;
                    break;

                case BrMediaSize.JISB5:
                    retVal = MediaSize.JISB5;
                    break;

                case BrMediaSize.JISB6:
                    retVal = MediaSize.JISB6;
                    break;

                case BrMediaSize.HAGAKI:
                    retVal = MediaSize.Hagaki;
                    break;

                case BrMediaSize.JENVCHOU3:
                    retVal = MediaSize.Chou3;
                    break;

                case BrMediaSize.YOU4:
                    retVal = MediaSize.You4;
                    break;

                case BrMediaSize.LBAN:
                    retVal = MediaSize.Photo_L;
                    break;

                case BrMediaSize.PHOTO_10x15cm:
                    retVal = MediaSize.BrQuarterLetter;
                    break;

                case BrMediaSize.HALF_LETTER:
                    retVal = MediaSize.BrHalfLetter;
                    break;

                case BrMediaSize.ICHIGO_FAMILY_MARUKYUU:
                    retVal = MediaSize.Marukyuu_Label;
                    break;
            }

            return retVal;
        }
        public static BrDeviceMasterData.BrPaper GetPrintPaper(MediaSize mediaSize)
        {
            // The kit size is converted with ToBrMediaSize before the master-data lookup. A size
            // with no Br counterpart becomes UNSUPPORTED and is looked up like any other key. Any
            // key absent from PaperSizes raises NotSupportedException rather than
            // KeyNotFoundException.
            var size = mediaSize.ToBrMediaSize();
            if (BrDeviceMasterData.BrPaper.PaperSizes.ContainsKey(size))
            {
                var paper = BrDeviceMasterData.BrPaper.PaperSizes[size];
                return paper;
            }
            else
            {
                throw new NotSupportedException("Specified media size is not supported.");
            }
        }

        private static List<PrintColor> ConvertBrColorProcessingListToPrintColorList(List<BrColorProcessing> colorProcessingList)
        {
            // Keeps the input order and any repeats. Device colors outside the three listed are
            // dropped, and an empty input gives an empty list.
            var ret = new List<PrintColor>();
            foreach (var c in colorProcessingList)
            {
                switch (c)
                {
                    case BrColorProcessing.BlackWhite:
                        ret.Add(PrintColor.BlackAndWhite);
                        break;
                    case BrColorProcessing.Grayscale:
                        ret.Add(PrintColor.Grayscale);
                        break;
                    case BrColorProcessing.FullColor:
                        ret.Add(PrintColor.FullColor);
                        break;
                }
            }

            return ret;
        }

        public static BrMediaSize ToBrMediaSize(this MediaSize size)
        {
            // Inverse of ConvertToMediaSize for the shared sizes. An unmapped size such as
            // CustomPaper yields UNSUPPORTED instead of a substitute, and GetBrPrintParameters
            // rejects that with ArgumentException.
            switch (size)
            {
                case MediaSize.A3:
                    return BrMediaSize.A3;
                case MediaSize.A4:
                    return BrMediaSize.A4;
                case MediaSize.A5:
                    return BrMediaSize.A5;
                case MediaSize.A6:
                    return BrMediaSize.A6;
                case MediaSize.B4:
                    return BrMediaSize.B4;
                case MediaSize.B5:
                    return BrMediaSize.B5;
                case MediaSize.B6:
                    return BrMediaSize.B6;
                case MediaSize.INK_C5:
                    return BrMediaSize.C5;
                case MediaSize.Letter:
                    return BrMediaSize.LETTER;
                case MediaSize.Legal:
                    return BrMediaSize.LEGAL;
                case MediaSize.Ledger:
                    return BrMediaSize.LEDGER;
                case MediaSize.Monarch:
                    return BrMediaSize.MONARCH;
                case MediaSize.Index_4x6:
                    return BrMediaSize.POSTCARD;
                case MediaSize.BrQuarterLetter:
                    return BrMediaSize.PHOTO_10x15cm;
                case MediaSize.Executive:
                    return BrMediaSize.EXECUTIVE;
                case MediaSize.JISB4:
                    return BrMediaSize.JISB4;
                case MediaSize.JISB5:
                    return BrMediaSize.JISB5;
                case MediaSize.JISB6:
                    return BrMediaSize.JISB6;
                case MediaSize.Hagaki:
                    return BrMediaSize.HAGAKI;
                case MediaSize.Chou3:
                    return BrMediaSize.JENVCHOU3;
                case MediaSize.You4:
                    return BrMediaSize.YOU4;
                case MediaSize.Photo_L:
                    return BrMediaSize.LBAN;
                case MediaSize.Legal2:
                    return BrMediaSize.LEGAL2;
                case MediaSize.BrHalfLetter:
                    return BrMediaSize.HALF_LETTER;
                case MediaSize.Marukyuu_Label:
                    return BrMediaSize.ICHIGO_FAMILY_MARUKYUU;

                default:
                    return BrMediaSize.UNSUPPORTED;
            }
        }

        public static BrPrintMediaType ToBrPrintMediaType(this PrintMediaType type)
        {
            // BrPhotoPaper has no device type of its own here and is sent as GlossyPaper; kit
            // types without a case map to Unknown.
            switch (type)
            {
                case PrintMediaType.BrPhotoPaper:
                    return BrPrintMediaType.GlossyPaper;
                case PrintMediaType.Envelope:
                    return BrPrintMediaType.Envelope;
                case PrintMediaType.GlossyPaper:
                    return BrPrintMediaType.GlossyPaper;
                case PrintMediaType.InkjetPaper:
                    return BrPrintMediaType.InkjetPaper;
                case PrintMediaType.PlainPaper:
                    return BrPrintMediaType.PlainPaper;
                case PrintMediaType.PrintableLabel:
                    return BrPrintMediaType.PrintableLabel;
                default:
                    return BrPrintMediaType.Unknown;
            }
        }

        public static Tuple<BrPrintOrientation, bool> ToBrPrintOrientationAndNeedReverse(this PrintPageOrientation orientation)
        {
            // The flag tells the caller the page must be turned around: ReverseLandscape gives
            // (Landscape, true) and ReversePortrait gives (Portrait, true). Any value not listed
            // gives (Auto, false).
            switch (orientation)
            {
                case PrintPageOrientation.Landscape:
                    return Tuple.Create(BrPrintOrientation.Landscape, false);

                case PrintPageOrientation.Portrait:
                    return Tuple.Create(BrPrintOrientation.Portrait, false);

                case PrintPageOrientation.ReverseLandscape:
                    return Tuple.Create(BrPrintOrientation.Landscape, true);

                case PrintPageOrientation.ReversePortrait:
                    return Tuple.Create(BrPrintOrientation.Portrait, true);

                default:
                    return Tuple.Create(BrPrintOrientation.Auto, false);
            }
        }

        public static Tuple<BrPrintScale, bool> ToBrPrintScale(this PrintScalingType scalingType)
        {
            // Item2 marks the auto-rotating variants; for example,
            // UniformFillImageableAreaWithAutoRotation gives (Fill, true). Unmapped types return
            // null instead of a default so that GetBrPrintParameters can reject them.
            switch (scalingType)
            {
                case PrintScalingType.NoScalingAtOrigin:
                    return Tuple.Create(BrPrintScale.Origin, false);

                case PrintScalingType.FitToImageableArea:
                    return Tuple.Create(BrPrintScale.Fit, false);

                case PrintScalingType.UniformFitToImageableArea:
                    return Tuple.Create(BrPrintScale.Uniform, false);

                case PrintScalingType.UniformFitToImageableAreaWithAutoRotation:
                    return Tuple.Create(BrPrintScale.Uniform, true);

                case PrintScalingType.UniformFillImageableArea:
                    return Tuple.Create(BrPrintScale.Fill, false);

                case PrintScalingType.UniformFillImageableAreaWithAutoRotation:
                    return Tuple.Create(BrPrintScale.Fill, true);

                case PrintScalingType.CustomScaling:
                    return Tuple.Create(BrPrintScale.Custom, false);

                default:
                    return null;
            }
        }

        public static BrPrintCustomScaling ToBrPrintCustomScaling(this PrintCustomScaling scaling)
        {
            // A missing custom scaling stays missing; GetBrPrintParameters asks for one only when
            // the scale is Custom.
            if (scaling == null)
            {
                return null;
            }
            else
            {
                // Alignments without a case fall back to Auto on each axis.
                // VerticalAlignment.Center is named Middle on the device side.
                BrHorizontalAlignment hAlign;
                switch (scaling.HAlign)
                {
                    case HorizontalAlignment.Center:
                        hAlign = BrHorizontalAlignment.Center;
                        break;

                    case HorizontalAlignment.Left:
                        hAlign = BrHorizontalAlignment.Left;
                        break;

                    case HorizontalAlignment.Right:
                        hAlign = BrHorizontalAlignment.Right;
                        break;

                    default:
                        hAlign = BrHorizontalAlignment.Auto;
                        break;
                }

                BrVerticalAlignment vAlign;
                switch (scaling.VAlign)
                {
                    case VerticalAlignment.Center:
                        vAlign = BrVerticalAlignment.Middle;
                        break;

                    case VerticalAlignment.Top:
                        vAlign = BrVerticalAlignment.Top;
                        break;

                    case VerticalAlignment.Bottom:
                        vAlign = BrVerticalAlignment.Bottom;
                        break;

                    default:
                        vAlign = BrVerticalAlignment.Auto;
                        break;
                }

                return new BrPrintCustomScaling(scaling.XScaling, scaling.YScaling, hAlign, vAlign);
            }
        }

        public static BrPrintLayout? ToBrPrintLayout(this PrintLayout layout)
        {
            // A nullable result lets an unknown layout be told apart from a real one;
            // GetBrPrintParameters throws on null.
            switch (layout)
            {
                case PrintLayout.Layout_1in1:
                    return BrPrintLayout.Layout_1in1;

                case PrintLayout.Layout_2in1:
                    return BrPrintLayout.Layout_2in1;

                case PrintLayout.Layout_4in1:
                    return BrPrintLayout.Layout_4in1;

                case PrintLayout.Layout_9in1:
                    return BrPrintLayout.Layout_9in1;

                case PrintLayout.Layout_16in1:
                    return BrPrintLayout.Layout_16in1;

                default:
                    return null;
            }
        }

        public static BrPrintLayoutDirection ToBrPrintLayoutDirection(this PrintLayoutDirection direction)
        {
            // Anything not listed, RightThenBottom included, becomes RightThenBottom.
            switch (direction)
            {
                case PrintLayoutDirection.BottomThenLeft:
                    return BrPrintLayoutDirection.BottomThenLeft;

                case PrintLayoutDirection.BottomThenRight:
                    return BrPrintLayoutDirection.BottomThenRight;

                case PrintLayoutDirection.LeftThenBottom:
                    return BrPrintLayoutDirection.LeftThenBottom;

                default:
                    return BrPrintLayoutDirection.RightThenBottom;
            }
        }

        public static BrDuplex ToBrDuplex(this Norvirex.AppDevKit.Common.Duplex duplex)
        {
            // Only the two flip modes produce two-sided output; every other value prints on one
            // side.
            switch (duplex)
            {
                case Norvirex.AppDevKit.Common.Duplex.FlipOnLongEdge:
                    return BrDuplex.FlipLongEdge;

                case Norvirex.AppDevKit.Common.Duplex.FlipOnShortEdge:
                    return BrDuplex.FlipShortEdge;

                default:
                    return BrDuplex.OneSide;
            }
        }

        public static BrColorProcessing? ToBrColorProcessing(this PrintColor color)
        {
            // Null marks a color the device cannot take, and GetBrPrintParameters turns it into
            // ArgumentException.
            switch (color)
            {
                case PrintColor.BlackAndWhite:
                    return BrColorProcessing.BlackWhite;

                case PrintColor.FullColor:
                    return BrColorProcessing.FullColor;

                case PrintColor.Grayscale:
                    return BrColorProcessing.Grayscale;

                default:
                    return null;
            }
        }

        public static BrPrintOutputQuality ToBrPrintOutputQuality(this PrintPageOutputQuality quality)
        {
            // Unlisted qualities, Normal among them, map to Normal.
            switch (quality)
            {
                case PrintPageOutputQuality.Document:
                    return BrPrintOutputQuality.Document;

                case PrintPageOutputQuality.Draft:
                    return BrPrintOutputQuality.Draft;

                case PrintPageOutputQuality.Photo:
                    return BrPrintOutputQuality.Photo;

                case PrintPageOutputQuality.High:
                    return BrPrintOutputQuality.High;

                case PrintPageOutputQuality.Eco:
                    return BrPrintOutputQuality.Eco;

                default:
                    return BrPrintOutputQuality.Normal;
            }
        }

        /// <summary>
        /// 印刷チケットからデバイス向けの印刷パラメーターを生成する
        /// </summary>
        public static BrPrintParameters GetBrPrintParameters(PrintTicket ticket, int dpi, Norvirex.AppDevKit.Common.Duplex duplex, BrContentType contentType, int copy, bool collate, BrPrintColorMatching colorMatching, OID_PrintIPrintInfo.BRJPCInfo brJPC, BrPrinterPDL pdl, BrPaperEjectionTray outputBin = BrPaperEjectionTray.AutoTray, bool useStandardOutputBinWhenFull = false, bool useLabelSlowDryingPrint = false)
        {
            // Checks run in a fixed order: paper size, color, scaling, then layout. The first
            // unsupported value throws ArgumentException before any parameters are built.
            var paperSize = ticket.PagePaper.SizeType.ToBrMediaSize();
            if (paperSize == BrMediaSize.UNSUPPORTED)
            {
                throw new ArgumentException("Not supported media size.");
            }

            if (!ticket.Color.ToBrColorProcessing().HasValue)
            {
                throw new ArgumentException("Not supported print color.");
            }
            // Value is read only after the HasValue check above, so it cannot throw here; the same
            // holds for the layout below.
            var color = ticket.Color.ToBrColorProcessing().Value;

            var scaleInfo = ticket.PageScale.ScalingType.ToBrPrintScale();
            if (scaleInfo == null)
            {
                throw new ArgumentException("Not supported scaling type.");
            }
            // Auto-rotation comes from the scaling choice, not from the ticket's orientation.
            var autoRotate = scaleInfo.Item2;

            var orientationInfo = ticket.PageOrientation.ToBrPrintOrientationAndNeedReverse();
            var pageOrientation = orientationInfo.Item1;
            // With auto-rotation the device gets Auto, while the ticket's orientation still
            // travels in pageOrientation. Example: Portrait with
            // UniformFitToImageableAreaWithAutoRotation gives orientation Auto and pageOrientation
            // Portrait. Portrait with FitToImageableArea gives Portrait for both.
            var orientation = autoRotate ? BrPrintOrientation.Auto : pageOrientation;
            var scale = scaleInfo.Item1;
            // Custom scaling values are converted only for the Custom scale and are null
            // otherwise, whatever the ticket holds.
            var customScaling = scale == BrPrintScale.Custom ? ticket.PageScale.CustomScaling.ToBrPrintCustomScaling() : null;

            if (!ticket.Layout.ToBrPrintLayout().HasValue)
            {
                throw new ArgumentException("Not supported layout.");
            }
            var layout = ticket.Layout.ToBrPrintLayout().Value;

            // The ticket's tray is translated through ParamConverter's InputBinDict, the same
            // table SpecToCapabilities uses for its tray list.
            var inputTray = ParamConverter.Convert<BrPaperFeedingTray, PrintInputTray>(ParamConverter.InputBinDict, ticket.Tray);

            // The given dpi is used for both axes, and the margin is Borderless only when the
            // ticket's paper asks for it. A JPEG constraint is attached only when brJPC is
            // non-null and its ID1 list has entries. A null brJPC makes the lifted comparison
            // false.
            return new BrPrintParameters
            {
                paperSize = paperSize,
                mediaType = ticket.MediaType.ToBrPrintMediaType(),
                duplex = duplex.ToBrDuplex(),
                color = color,
                orientation = orientation,
                scale = scale,
                quality = ticket.PageOutputQuality.ToBrPrintOutputQuality(),
                resolution = new BrResolution(dpi, dpi),
                margin = ticket.PagePaper.Borderless ? BrPrintMargin.Borderless : BrPrintMargin.Normal,
                printContent = contentType,
                copyCount = copy,
                collate = collate ? BrPrintCollate.Collate : BrPrintCollate.NoCollate,
                colorMatching = colorMatching,
                customScaling = customScaling,
                layout = layout,
                layoutDirection = ticket.LayoutDirection.ToBrPrintLayoutDirection(),
                pageOrientation = pageOrientation,
                constraint = brJPC?.ID1.Count > 0 ? new BrPDLJpegBuilder.BrPDLJpegParametersConstraint(brJPC) : null,
                inputTray = inputTray,
                outputTray = outputBin,
                useStandardTrayWhenFull = useStandardOutputBinWhenFull,
                labelSlowDryingPrint = useLabelSlowDryingPrint,
                encoding = pdl,
            };
        }

        // ネットワークのプリンターをスキャンし結果を示すクラスを作成するメソッド群 ---------- ここから -----------

        /// <summary>
        /// ネットワーク接続のプリンターの情報を取得し、プリントサービスの結果を返す
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="category">プリンターのカテゴリー</param>
        /// <param name="spec">プリンターの情報</param>
        /// <returns>プリントサービスの結果</returns>
        public static PrintServiceResult GetNetworkPrinterSpec(string ipAddress, DeviceCategory category, string modelName, out BrDeviceSpec spec, PrintMibGetter printMibGetter = null)
        {
            // An injected getter takes the place of a new one bound to ipAddress. Its properties
            // are read only after the single ExecuteGetMib call below.
            PrintMibGetter getter = printMibGetter ?? new PrintMibGetter(ipAddress);


            var result = getter.ExecuteGetMib();

            // Both MIB failure kinds return ErrorOthers with spec set to null. The result carries
            // the stack trace and message of the exception the getter recorded.
            if (result == PrintMibGetter.MIBGetResult.FailureInConnection)
            {
                // MIB取得失敗時はModel Nameは設定しない
                spec = null;

                PrintServiceResult excepResult;
                excepResult = new PrintServiceResult { State = PrintState.ErrorOthers, ErrorLocation = new StackTrace(getter.OccuredException), Detail = getter.OccuredException.Message };

                return excepResult;
            }
            else if (result == PrintMibGetter.MIBGetResult.FailureInException)
            {
                // MIB取得失敗時はModel Nameは設定しない
                spec = null;

                PrintServiceResult excepResult;
                excepResult = new PrintServiceResult { State = PrintState.ErrorOthers, ErrorLocation = new StackTrace(getter.OccuredException), Detail = getter.OccuredException.Message };

                return excepResult;
            }
            else if (result != PrintMibGetter.MIBGetResult.Success)
            {
                // Any other non-success result gets the same error state but a fixed "Unknown
                // Error" detail.
                spec = null;
                PrintServiceResult unknownResult;
                unknownResult = new PrintServiceResult { State = PrintState.ErrorOthers, ErrorLocation = new StackTrace(getter.OccuredException), Detail = "Unknown Error" };

                return unknownResult;
            }

            // Paper names the device reports are matched against _paperSizeDict without regard to
            // case, and names it does not know are dropped.
            List<BrMediaSize> sizeList = CreatetMediaSizeListFromStrList(getter.PrintPapersSupport);
            bool isDuplex = getter.PrintDuplexSupport;
            List<BrColorProcessing> colorList = new List<BrColorProcessing>();
            // Grayscale is never offered on this path: a color device lists FullColor and
            // BlackWhite, and a monochrome one lists only BlackWhite.
            if (getter.PrintColorSupport)
            {
                colorList.Add(BrColorProcessing.FullColor);
                colorList.Add(BrColorProcessing.BlackWhite);
            }
            else
            {
                colorList.Add(BrColorProcessing.BlackWhite);
            }

            var copyPrintSupport = getter.PrintCopyPrintSupport;
            var labelPrintSupport = getter.PrintLabelPrintSupport;
            var labelPrintFormat = getter.PrintLabelPrintFormat;
            var romVersion = getter.FirmwareRomSubVersion;

            // Landscape sizes come from the model-name table when it knows the model, and only
            // otherwise from the MIB, as the SupportLandscapeMedia assignment below shows.
            var landscapeMediaSizes = BrDeviceSpec.GetSupportLandscapeMedia(modelName);

            var devConstraint = BrDeviceSpec.GetDevicePrintConstraint(modelName);

            // Only the PDL branches below return this success result; each failure path builds its
            // own.
            PrintServiceResult scanResult = new PrintServiceResult(){State = PrintState.Success};

            spec = new BrDeviceSpec
            {
                DeviceType = BrDeviceModelType.Printer,
                ScannerSpec = null,
                PrinterSpec = new BrPrinterSpec
                {
                    SupportMedia = sizeList,
                    SupportLandscapeMedia = landscapeMediaSizes ?? getter.SupportedLandscapePapers,
                    SupportPrintColor = colorList,
                    SupportPrintDuplex = isDuplex,
                    BRJPCSpec = getter.PrintBRJPCInfo,
                    SupportCopyPrint = copyPrintSupport,
                    OutputTrays = getter.PrintPaperEjectionTraySupport,
                    InputTrays = getter.PrintPaperFeedingTraysSupport,
                    SupportLabelPrint = labelPrintSupport,
                    LabelPrintFormats = labelPrintFormat,
                    PrinterPageRotateCommandSuppress = getter.PrinterPageRotateCommandSuppress,
                    Constraint = devConstraint,
                }
            };

            // The caller's category fixes the printer type. Any category other than LaserOrLED and
            // Inkjet discards the spec built above and reports the device as unsupported, even
            // though the MIB read succeeded.
            if (category == DeviceCategory.LaserOrLED)
            {
                spec.PrinterSpec.PrinterType = BrPrinterModelType.CobraLaser;
            }
            else if (category == DeviceCategory.Inkjet)
            {
                spec.PrinterSpec.PrinterType = BrPrinterModelType.CobraInk;
            }
            else
            {
                spec = null;
                return NotSupportedError();
            }

            {
                // The supported PDL set is computed before the default is chosen, from the same
                // getter flags.
                spec.PrinterSpec.SupportPDLTypes = GetNetworkPrinterPDLSupportLists(spec.PrinterSpec.PrinterType, getter);
            }
            // Default PDL selection, where the first match wins. With BRScript support, a Cobra
            // model becomes a CobraPrinter defaulting to BRScript3. A model on DL_NG_FIRM_LIST
            // that also has common-PDL support gets BRScript3 when IsNGFirm matches its ROM
            // version, and Urf otherwise. Failing both, BRScript3 is chosen when no BRJPC info was
            // read. A device with BRScript and BRJPC info that matches none of these falls through
            // to the checks below.
            if (getter.PrintBrScriptSupport)
            {
                if (BrDeviceSpec.IsCobraDevice(modelName))
                {
                    spec.DeviceType = BrDeviceModelType.CobraPrinter;
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.BRScript3;
                    return scanResult;
                }
                else if (getter.PrintBrCommonPDLSupport && Norvirex.Print.NGFirmInfoUtil.ContainsModelName(Norvirex.Print.SpecialDeviceList.DL_NG_FIRM_LIST, modelName))
                {
                    if (Norvirex.Print.NGFirmInfoUtil.IsNGFirm(Norvirex.Print.SpecialDeviceList.DL_NG_FIRM_LIST, modelName, romVersion))
                    {
                        spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.BRScript3;
                        return scanResult;
                    }
                    else
                    {
                        spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                        return scanResult;
                    }
                }
                else if (getter.PrintBRJPCInfo is null)
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.BRScript3;
                    return scanResult;
                }
            }

            // Common-PDL devices default to Urf when the MIB reports auto-rotate. Without
            // auto-rotate a laser still gets Urf and an inkjet gets Pclxl. Example: an inkjet with
            // no BRScript and common PDL without auto-rotate ends up with Pclxl.
            if (getter.PrintBrCommonPDLSupport)
            {
                if (getter.PrintBrCommonPDLAutoRotate)
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                    return scanResult;
                }
                else
                {
                    spec.PrinterSpec.DefaultPDLType = spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraLaser ? BrPrinterPDL.Urf : BrPrinterPDL.Pclxl;
                    return scanResult;
                }
            }
            else if (spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraLaser && getter.PrintHBPSupport && !getter.PrintColorSupport)
            {
                // A monochrome laser with HBP support but no common PDL falls back to LBP.
                spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.LBP;
                return scanResult;
            }
            // Every other combination drops the spec and reports the device as unsupported.
            spec = null;
            return NotSupportedError();
        }

        /// <summary>
        /// プリントと連携想定のPDLのセットを取得
        /// </summary>
        /// <param name="model"></param>
        /// <param name="getter"></param>
        /// <returns></returns>
        private static HashSet<BrPrinterPDL> GetNetworkPrinterPDLSupportLists(BrPrinterModelType model, PrintMibGetter getter)
        {
            // Flags are read independently, so a device can list several PDLs or none. Common PDL
            // adds Urf when auto-rotating and Pclxl otherwise, never both. BRScript adds
            // BRScript3, and a monochrome CobraLaser with HBP adds LBP. Example: a mono laser with
            // BRScript and HBP but no common PDL gives {BRScript3, LBP}.
            var pdlSet = new HashSet<BrPrinterPDL>();
            if (getter.PrintBrCommonPDLSupport)
            {
                if (getter.PrintBrCommonPDLAutoRotate)
                {
                    pdlSet.Add(BrPrinterPDL.Urf);
                }
                else
                {
                    pdlSet.Add(BrPrinterPDL.Pclxl);
                }
            }
            if (getter.PrintBrScriptSupport)
            {
                pdlSet.Add(BrPrinterPDL.BRScript3);
            }
            if (!getter.PrintColorSupport && getter.PrintHBPSupport && model == BrPrinterModelType.CobraLaser)
            {
                pdlSet.Add(BrPrinterPDL.LBP);
            }
            return pdlSet;
        }
        // ネットワークのプリンターをスキャンし結果を示すクラスを作成するメソッド群 ---------- ここまで -----------

        /// <summary>
        /// USB 接続のプリンターを探し、プリントサービスの結果を返
        /// </summary>
        /// <returns>プリントサービスの結果</returns>
        public static PrintServiceResult GetUSBPrinterSpec(DeviceInfo info, out BrDeviceSpec spec)
        {
            // A USB device that cannot be opened returns its state with an empty detail and no
            // spec.
            IBrConnection connection;
            var retState = GetUSBConnection(info, out connection);

            if (retState != PrintState.Success)
            {
                spec = null;
                return new PrintServiceResult { State = retState, ErrorLocation = new StackTrace(), Detail = string.Empty };
            }

            // GetPrinterSpecViaPJL hands back a spec even when one of its queries fails. So copy
            // print is switched off for every USB result that reaches this point, successful or
            // not.
            var result = GetPrinterSpecViaPJL(connection, out spec);
            if(spec is not null)
            {
                spec.PrinterSpec.SupportCopyPrint = false;
            }

            // PML values are read only after a fully successful PJL pass. GetPrinterInfoFromPML
            // opens its own connection through PMLGetValues rather than reusing the USB connection
            // above.
            if (result.State == PrintState.Success && spec is not null)
            {
                var landscapemedias = BrDeviceSpec.GetSupportLandscapeMedia(info.ModelName);
                var pmlInfo = GetPrinterInfoFromPML(info);
                // BRJPCSpec is replaced with the PML result, which is null when the device
                // returned none.
                spec.PrinterSpec.BRJPCSpec = pmlInfo.BRJPCInfo;
                // As on the network path, a model-name table entry outranks what the device
                // reported.
                spec.PrinterSpec.SupportLandscapeMedia = landscapemedias ?? pmlInfo.SupportLandscapePapers;

                // A device that returned BRJPC info is switched to Urf as its default and gains
                // Urf in its PDL set. This overrides the choice made from the PJL languages.
                if (!(spec.PrinterSpec.BRJPCSpec is null))
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                    spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.Urf);
                }
            }

            return result;
        }

        public static PrinterPMLInfo GetPrinterInfoFromPML(DeviceInfo devInfo)
        {
            // Two exchanges run in sequence. The first asks for the BRJPC block and the landscape
            // paper count together. If the count came back as an int, it sizes a second exchange
            // for the per-paper index entries.
            PrinterPMLInfo info = new PrinterPMLInfo();
            var brjCommand = new OID_PrintIPrintInfo();
            var landscapeCommand = new OID_CapablityLandscapePaperCount();
            // The local token source is never cancelled, so its token only fills PMLGetValues'
            // parameter; it is disposed after both exchanges.
            using (var cancel = new CancellationTokenSource())
            {
                var brjOid = brjCommand.Mib.Original;
                var landscapeOid = landscapeCommand.Mib.Original;
                var oids = new List<string> { brjOid, landscapeOid };
                // An unreachable device gives an empty dictionary here, not an exception, so both
                // branches below fall through to their defaults.
                var values = PMLGetValues(devInfo, oids, cancel.Token);

                if (values.ContainsKey(brjOid))
                {
                    // Only a byte-array value is parsed; a reply decoded as int, bool or text
                    // leaves BRJPCInfo null.
                    if (values[brjOid] is byte[])
                    {
                        var byteInfo = values[brjOid] as byte[];
                        info.BRJPCInfo = OID_PrintIPrintInfo.BRJPCInfo.Parse(byteInfo);
                    }
                }
                // A missing or non-int count, including a failed exchange that returned an empty
                // dictionary, goes to the fallback branch instead.
                if (values.ContainsKey(landscapeOid) && (values[landscapeOid] is int))
                {
                    var count = (int)values[landscapeOid];
                    var paperIndexCommand = new OID_CapablityLandscapePaperIndex(count);
                    // One OID is built per index entry. With a count of 3, three OIDs are
                    // requested and each int reply is collected in OID order, skipping entries
                    // that did not come back as an int.
                    var paperOids = new List<string>(paperIndexCommand.Entries.Select(e => e.Mib.Original));
                    var paperValues = PMLGetValues(devInfo, paperOids, cancel.Token);
                    var indexsList = new List<int>();
                    foreach (var poid in paperOids)
                    {
                        if (paperValues.ContainsKey(poid))
                        {
                            if (paperValues[poid] is int)
                            {
                                indexsList.Add((int)paperValues[poid]);
                            }
                        }
                    }
                    // ConvertIndexToMediaSize turns the collected device indexes into media sizes;
                    // an empty index list is passed as is.
                    info.SupportLandscapePapers = OID_CapablityLandscapePaperIndex.ConvertIndexToMediaSize(indexsList);
                }
                else
                {
                    // 非対応端末や非対応ファームの場合、あらかじめ定義されているデータを使用
                    info.SupportLandscapePapers = BrDeviceSpec.GetSupportLandscapeMediaForOnlyUSB(devInfo.ModelName) ?? new List<BrMediaSize>();
                }
            }

            return info;
        }

        /// <summary>
        /// 個別対応が必要なデバイス情報群を取得する
        /// </summary>
        /// <param name="devInfo">対象端末の装置情報</param>
        /// <returns></returns>
        public static Tuple<bool, bool, int, bool, bool, OID_PrintIPrintInfo.BRJPCInfo.PanelType> GetDeviceInfoFromPML(DeviceInfo devInfo)
        {
            // Each value keeps its default (false, 0 or PanelType.None) unless its OID came back
            // with a usable reply. The tuple is ordered: support flag, enabled flag, version,
            // capability status .1, capability status .2, panel type.
            bool isPhoenixVersionValid = false;
            bool isPhoenixCapabilityEnabled = false;
            int phoenixVersion = 0;
            bool isPhoenixCapabilities2_20AuthEnabled = false;
            bool isPhoenixCapabilityScanDriverFreePath = false;
            var foundPanelType = OID_PrintIPrintInfo.BRJPCInfo.PanelType.None;
            var phoenixSupportCommand = new OID_PhoenixSupport();
            var phoenixEnableCommand = new OID_PhoenixEnabled();
            var phoenixVersionCommand = new OID_PhoenixVersion();
            var phoenixCapabilityStatusCommand = new OID_PhoenixCapabilityStatus();
            var brjCommand = new OID_PrintIPrintInfo();

            // Any exception is only traced. Values set before it are still returned, so a failure
            // part-way through yields a mix of read and default values.
            try
            {
                using (var cancel = new CancellationTokenSource())
                {
                    var supportOid = phoenixSupportCommand.Mib.Original;
                    var enabledOid = phoenixEnableCommand.Mib.Original;
                    var versionOid = phoenixVersionCommand.Mib.Original;
                    // The two capability status entries are addressed by appending .1 and .2 to
                    // the base OID. All six OIDs go out in one exchange.
                    var capabilityStatusOid = String.Format("{0}.{1}", phoenixCapabilityStatusCommand.Mib.Original, 1);
                    var capabilityStatusOid2 = String.Format("{0}.{1}", phoenixCapabilityStatusCommand.Mib.Original, 2);
                    var brjOid = brjCommand.Mib.Original;
                    var oids = new List<string> { supportOid, enabledOid, versionOid, capabilityStatusOid, capabilityStatusOid2, brjOid };
                    var values = PMLGetValues(devInfo, oids, cancel.Token);

                    if (values.TryGetValue(supportOid, out var supportValue))
                    {
                        {
                            // A flag is on when it reads 1 (PMLIntValue: an integer, or text
                            // "31"); anything else leaves it false.
                            if (PMLIntValue(supportValue) == 1)
                            {
                                isPhoenixVersionValid = true;
                            }
                        }
                    }

                    if (values.TryGetValue(enabledOid, out var enabledValue))
                    {
                        {
                            if (PMLIntValue(enabledValue) == 1)
                            {
                                isPhoenixCapabilityEnabled = true;
                            }
                        }
                    }

                    if (values.TryGetValue(versionOid, out var versionValue))
                    {
                        // The version reads the same way, so "33" gives version 3; an
                        // unreadable value gives 0.
                        phoenixVersion = PMLIntValue(versionValue) ?? 0;
                    }

                    if (values.TryGetValue(capabilityStatusOid, out var capabilityStatusValue))
                    {
                        {
                            if (PMLIntValue(capabilityStatusValue) == 1)
                            {
                                isPhoenixCapabilities2_20AuthEnabled = true;
                            }
                        }
                    }

                    if (values.TryGetValue(capabilityStatusOid2, out var capabilityStatusValue2))
                    {
                        {
                            if (PMLIntValue(capabilityStatusValue2) == 1)
                            {
                                isPhoenixCapabilityScanDriverFreePath = true;
                            }
                        }
                    }

                    if (values.TryGetValue(brjOid, out var brjValue))
                    {
                        if (brjValue is byte[])
                        {
                            // The panel type comes from the same BRJPC block that
                            // GetPrinterInfoFromPML parses; a null parse result gives None.
                            foundPanelType = (OID_PrintIPrintInfo.BRJPCInfo.Parse(brjValue as byte[]))?.ID17 ?? OID_PrintIPrintInfo.BRJPCInfo.PanelType.None;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception in GetPhoenixInfoFromPML() [" + ex.ToString() + "]");
            }

            return Tuple.Create(isPhoenixVersionValid, isPhoenixCapabilityEnabled, phoenixVersion, isPhoenixCapabilities2_20AuthEnabled, isPhoenixCapabilityScanDriverFreePath, foundPanelType);
        }

        /// <summary>
        /// USB 接続のプリンターからスペックの情報を取得し、BrDeviceSpec 型で返す
        /// </summary>
        /// <param name="connection">USB 接続を示したインスタンス</param>
        /// <returns>プリンターのスペック</returns>
        private static PrintServiceResult GetPrinterSpecViaPJL(IBrConnection connection, out BrDeviceSpec spec)
        {
            // The spec exists before the first query, so an early error return leaves the caller a
            // partly filled spec. Queries run in order (config, model, then duplex) over one PJL
            // client that is disposed at the end.
            spec = new BrDeviceSpec();
            spec.DeviceType = BrDeviceModelType.Printer;
            using (var pjl = new BrPJLClient(connection))
            {
                var configInfo = pjl.GetInfo(new ConfigPJL());
                if (configInfo.State != BrPJLState.Success)
                {
                    // Mapped through ToServiceResult, which turns NotSupported into the
                    // not-supported error and other failures into a connection failure.
                    return ToServiceResult(configInfo.State);
                }

                // Paper names go through the same case-insensitive table as the network path; an
                // empty list is replaced at the end.
                spec.PrinterSpec.SupportMedia = CreatetMediaSizeListFromStrList(configInfo.Value.Papers);

                var modelInfo = pjl.GetInfo(new BrModelInfoPJL());
                if (modelInfo.State != BrPJLState.Success)
                {
                    return ToServiceResult(modelInfo.State);
                }

                // More than one color means a color device: NumberOfColors 4 gives BlackWhite and
                // FullColor, and 1 gives BlackWhite only.
                if (modelInfo.Value.NumberOfColors > 1)
                {
                    spec.PrinterSpec.SupportPrintColor = new List<BrColorProcessing> { BrColorProcessing.BlackWhite, BrColorProcessing.FullColor };
                }
                else
                {
                    spec.PrinterSpec.SupportPrintColor = new List<BrColorProcessing> { BrColorProcessing.BlackWhite };
                }

                {
                    // Upper-casing makes the match case-insensitive. LASER is tested first, so an
                    // engine string containing both LASER and INK counts as a laser. Example:
                    // "InkJet" becomes CobraInk, and a string with none of the three words becomes
                    // RendatixLaser.
                    var engine = modelInfo.Value.EngineType.ToUpper();
                    if (engine.Contains("LASER"))
                    {
                        spec.PrinterSpec.PrinterType = BrPrinterModelType.CobraLaser;
                    }
                    else if (engine.Contains("INK") || engine.Contains("COBRA"))
                    {
                        spec.PrinterSpec.PrinterType = BrPrinterModelType.CobraInk;
                    }
                    else
                    {
                        spec.PrinterSpec.PrinterType = BrPrinterModelType.RendatixLaser;
                    }
                }

                // PostScript in the language list takes priority over the engine type: it defaults
                // to Urf and adds both BRScript3 and Urf. Without it, inkjets and color lasers get
                // Urf and monochrome lasers get LBP. RendatixLaser gets Unknown with no PDL added.
                if (configInfo.Value.Languages.Contains("POSTSCRIPT", StringComparer.OrdinalIgnoreCase))
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                    spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.BRScript3);
                    spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.Urf);
                }
                else if (spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraInk)
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                    spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.Urf);
                }
                else if (spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraLaser)
                {
                    if (spec.PrinterSpec.SupportPrintColor.Contains(BrColorProcessing.FullColor))
                    {
                        spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Urf;
                        spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.Urf);
                    }
                    else
                    {
                        spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.LBP;
                        spec.PrinterSpec.SupportPDLTypes.Add(BrPrinterPDL.LBP);
                    }
                }
                else
                {
                    spec.PrinterSpec.DefaultPDLType = BrPrinterPDL.Unknown;
                }

                // Duplex is reported when the query succeeds with a non-empty type string.
                // NotSupported means no duplex, and any other state aborts with an error.
                var result = pjl.GetInfo(new DuplexConfigPJL());
                if (result.State == BrPJLState.Success)
                {
                    spec.PrinterSpec.SupportPrintDuplex = result.Value.Type.Length > 0;
                }
                else if (result.State == BrPJLState.NotSupported)
                {
                    spec.PrinterSpec.SupportPrintDuplex = false;
                }
                else
                {
                    return ToServiceResult(result.State);
                }

                // A device that listed no paper the table knows gets a list derived from its
                // printer type and A4 instead.
                if (spec.PrinterSpec.SupportMedia.Count == 0)
                {
                    spec.PrinterSpec.SupportMedia = BrPrinterSpec.CreatetMediaSizeListFromPrinterSize(spec.PrinterSpec.PrinterType, BrMediaSize.A4, null);
                }
            }

            return new PrintServiceResult { State = PrintState.Success };
        }

        /// <summary>
        /// プリントマネージャーから取得した PJL の戻り値（ BrPJLResult ）のステータスからプリントサービスの結果を作成
        /// </summary>
        /// <param name="state">PJL を送受信した結果のステータス</param>
        /// <returns>プリントサービスの結果</returns>
        private static PrintServiceResult ToServiceResult(BrPJLState state)
        {
            // NotSupported becomes the generic not-supported error (ErrorOthers) and Success a
            // plain success. Every other PJL state becomes a connection failure with the detail
            // "IO Error".
            if (state == BrPJLState.NotSupported)
            {
                return NotSupportedError();
            }
            else if (state == BrPJLState.Success)
            {
                return new PrintServiceResult { State = PrintState.Success };
            }
            else
            {
                return new PrintServiceResult { State = PrintState.ErrorConnectionFailure, ErrorLocation = new StackTrace(), Detail = "IO Error" };
            }
        }

        /// <summary>
        /// USB 接続を取得出来た接続元
        /// </summary>
        /// <param name="connection">USB 接続を取得出来た場合の USB 接続先や、その他接続先のインスタンス</param>
        /// <returns>USB 経由で取得出来たか、その他の場合は接続が取れなかった理由含む結果</returns>
        private static PrintState GetUSBConnection(DeviceInfo info, out IBrConnection connection)
        {
            // The printer is found by vendor ID, product ID and serial number. No match returns
            // ErrorDeviceIsNotFound with a null connection.
            var connectionTarget = new BrUsbPrintSocket();
            if (!connectionTarget.Connect(info.ConnectionInfo.VendorID, info.ConnectionInfo.ProductID, info.SerialNumber))
            {
                connection = null;
                return PrintState.ErrorDeviceIsNotFound;
            }

            connection = new PrintPortController.BrUsbConnection(connectionTarget);
            // Only the write direction gets TimeOutTime here.
            connection.SetTimeout(TimeOutTime, BrConnectionDirection.Write);

            return PrintState.Success;
        }

        /// <summary>
        /// 未サポート機種が選択された場合は「未サポートエラー」を返す
        /// </summary>
        /// <returns>未サポートエラーのプリントサービスの結果</returns>
        private static PrintServiceResult NotSupportedError()
        {
            // The stack trace records where the error object was created, so it points into this
            // class rather than at the failing device call.
            return new PrintServiceResult { State = PrintState.ErrorOthers, ErrorLocation = new StackTrace(), Detail = "The device is not supported." };
        }
        //---------------- Start: スキャンの結果からキャパビリティへの変換 --------------------
        public static PrintCapabilities SpecToCapabilities(BrDeviceSpec spec)
        {
            // Builds the capability set mostly from fixed lists. Media sizes, duplex, colors,
            // PDLs, BRJPC qualities, trays, copy support and label support come from the spec.
            PrintCapabilities capabilities = new PrintCapabilities();

            capabilities.MediaSizes = CreatetMediaSizeListFromBrStoredDeviceInfoParams(spec);
            if (capabilities.MediaSizes.Contains(MediaSize.CustomPaper))
            {
                if (capabilities.MediaSizes.Contains(MediaSize.A3))
                {
                    capabilities.MaxCustomMediaSize = new RectSize { Width = 11690, Height = 16540, Unit = MeasurementUnit.MilliInch };
                }
                else
                {
                    capabilities.MaxCustomMediaSize = new RectSize { Width = 8500, Height = 11000, Unit = MeasurementUnit.MilliInch };
                }

                if (capabilities.MediaSizes.Contains(MediaSize.Photo_L))
                {
                    capabilities.MinCustomMediaSize = new RectSize { Width = 3500, Height = 5000, Unit = MeasurementUnit.MilliInch };
                }
                else
                {
                    capabilities.MinCustomMediaSize = new RectSize { Width = 4130, Height = 5830, Unit = MeasurementUnit.MilliInch };
                }
            }
            else
            {
                capabilities.MaxCustomMediaSize = null;
                capabilities.MinCustomMediaSize = null;
            }
            // Inkjets whose device type is not CobraPrinter offer five media types and, below,
            // borderless printing. Every other printer offers plain paper only and no borderless
            // printing.
            if (spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraInk && spec.DeviceType != BrDeviceModelType.CobraPrinter)
            {
                capabilities.MediaTypes = new List<PrintMediaType> { PrintMediaType.PlainPaper, PrintMediaType.InkjetPaper, PrintMediaType.BrPhotoPaper, PrintMediaType.GlossyPaper, PrintMediaType.Envelope };
            }
            else
            {
                capabilities.MediaTypes = new List<PrintMediaType> { PrintMediaType.PlainPaper };
            }

            capabilities.DuplexSupport = spec.PrinterSpec.SupportPrintDuplex;
            capabilities.BorderlessSupport = spec.PrinterSpec.PrinterType == BrPrinterModelType.CobraInk && spec.DeviceType != BrDeviceModelType.CobraPrinter;
            // File types, a copy limit of 100 and the disabled secure and economy modes are fixed
            // for every device.
            capabilities.PrintableFileTypes = new List<FileType>{ FileType.PDF, FileType.JPEG, FileType.BMP };
            capabilities.MaxCopyCount = 100;
            capabilities.SecurePrintSupport = false;
            capabilities.EconoModeSupport = false;
            capabilities.Colors = ConvertBrColorProcessingListToPrintColorList(spec.PrinterSpec.SupportPrintColor);

            capabilities.Layouts = new List<PrintLayout>
            {
                PrintLayout.Layout_1in1,
                PrintLayout.Layout_2in1,
                PrintLayout.Layout_4in1,
                PrintLayout.Layout_9in1,
                PrintLayout.Layout_16in1,
            };
            capabilities.LayoutDirections = new List<PrintLayoutDirection>
            {
                PrintLayoutDirection.BottomThenRight,
                PrintLayoutDirection.RightThenBottom,
                PrintLayoutDirection.BottomThenLeft,
                PrintLayoutDirection.LeftThenBottom,
            };

            // Encodings always start with Auto and gain one entry per supported PDL, in the set's
            // enumeration order. Pclxl and Urf both map to BrGeneric, so a set holding both adds
            // it twice. Example: {Urf, BRScript3} gives Auto, BrGeneric, PostScript.
            capabilities.Encodings = new List<PrintEncoding>
            {
                PrintEncoding.Auto,
            };
            foreach (var pdl in spec.PrinterSpec.SupportPDLTypes)
            {
                switch (pdl)
                {
                    case BrPrinterPDL.Pclxl:
                    case BrPrinterPDL.Urf:
                        capabilities.Encodings.Add(PrintEncoding.BrGeneric);
                        break;

                    case BrPrinterPDL.LBP:
                        capabilities.Encodings.Add(PrintEncoding.PCLBaseMonochromeLaserSpecific);
                        break;

                    case BrPrinterPDL.PWGRaster:
                        capabilities.Encodings.Add(PrintEncoding.PWGRaster);
                        break;

                    case BrPrinterPDL.BRScript3:
                        capabilities.Encodings.Add(PrintEncoding.PostScript);
                        break;

                    case BrPrinterPDL.GeneralPurpose:
                        break;

                    default:
                        break;
                }
            }

            // InkjetModelSpecific is offered only when it is the default PDL, not when it is
            // merely in the set.
            switch (spec.PrinterSpec.DefaultPDLType)
            {
                case BrPrinterPDL.InkjetModelSpecific:
                    capabilities.Encodings.Add(PrintEncoding.InkjetModelSpecific);
                    break;
            }

            // The memory check uses A3 when the device lists A3 and Legal otherwise, at 600 dpi.
            var memoryChecker = Norvirex.Environment.Current.CreateMemoryChecker();
            var isOk = false;
            {
                if (capabilities.MediaSizes.Contains(MediaSize.A3))
                {
                    isOk = memoryChecker.MayProcessImage(BrMediaSize.A3, 600, 4, 100L);
                }
                else
                {
                    isOk = memoryChecker.MayProcessImage(BrMediaSize.LEGAL, 600, 4, 100L);
                }
            }

            // When LBP output is possible and the memory check fails, only Draft is offered and
            // DeviceOutputQualities is left as constructed.
            if (capabilities.Encodings.Contains(PrintEncoding.PCLBaseMonochromeLaserSpecific) && !isOk)
            {
                capabilities.PageOutputQualities = new List<PrintPageOutputQuality> { PrintPageOutputQuality.Draft };
            }
            else
            {
                // With BRJPC info, qualities come from ID2 when the default PDL is PWGRaster and
                // from ID1 otherwise. Entries whose quality or media type is missing from the
                // dictionaries below are skipped. Example: ID1 entries (Normal, PlainPaper),
                // (High, PlainPaper) and (Normal, CoatedPaper) give PageOutputQualities [Normal,
                // High]. DeviceOutputQualities becomes {PlainPaper: [Normal, High], GlossyPaper:
                // [Normal]}.
                if (!(spec.PrinterSpec.BRJPCSpec is null))
                {
                    capabilities.DeviceOutputQualities = new Dictionary<PrintMediaType, List<PrintPageOutputQuality>>();
                    capabilities.PageOutputQualities = new List<PrintPageOutputQuality>();
                    if (spec.PrinterSpec.DefaultPDLType == BrPrinterPDL.PWGRaster)
                    {
                        foreach (var qualityInfo in spec.PrinterSpec.BRJPCSpec.ID2)
                        {
                            if (_qualityTypeDict.TryGetValue(qualityInfo.Quality, out var pageOutputQuality) &&
                                _mediaTypeDict.TryGetValue(qualityInfo.Media, out var mediaType))
                            {
                                if (!capabilities.PageOutputQualities.Contains(pageOutputQuality))
                                {
                                    capabilities.PageOutputQualities.Add(pageOutputQuality);
                                }

                                // The page list is kept free of repeats, but the per-media list is
                                // not: a repeated entry adds the quality to that media twice. A
                                // list already in the dictionary is extended in place, and a new
                                // one is stored by the assignment below.
                                if (!capabilities.DeviceOutputQualities.TryGetValue(mediaType, out var qualities))
                                {
                                    qualities = new List<PrintPageOutputQuality>();
                                }
                                qualities.Add(pageOutputQuality);
                                capabilities.DeviceOutputQualities[mediaType] = qualities;
                            }
                        }
                    }
                    else
                    {
                        foreach (var qualityInfo in spec.PrinterSpec.BRJPCSpec.ID1)
                        {
                            if (_qualityTypeDict.TryGetValue(qualityInfo.Quality, out var pageOutputQuality) &&
                                _mediaTypeDict.TryGetValue(qualityInfo.Media, out var mediaType))
                            {
                                if (!capabilities.PageOutputQualities.Contains(pageOutputQuality))
                                {
                                    capabilities.PageOutputQualities.Add(pageOutputQuality);
                                }

                                if (!capabilities.DeviceOutputQualities.TryGetValue(mediaType, out var qualities))
                                {
                                    qualities = new List<PrintPageOutputQuality>();
                                }
                                qualities.Add(pageOutputQuality);
                                capabilities.DeviceOutputQualities[mediaType] = qualities;
                            }
                        }
                    }
                    // If no entry mapped, Normal and High are offered and DeviceOutputQualities
                    // stays an empty dictionary. This differs from the null used when there is no
                    // BRJPC info.
                    if (capabilities.PageOutputQualities.Count == 0)
                    {
                        capabilities.PageOutputQualities = new List<PrintPageOutputQuality>
                    {
                        PrintPageOutputQuality.Normal,
                        PrintPageOutputQuality.High,
                    };
                    }
                }
                else
                {
                    capabilities.DeviceOutputQualities = null;
                    capabilities.PageOutputQualities = new List<PrintPageOutputQuality>
                {
                    PrintPageOutputQuality.Normal,
                    PrintPageOutputQuality.High,
                };
                }
            }

            // Resolutions are fixed at 150, 300 and 600 dpi, the same on both axes.
            capabilities.Resolutions = new List<Resolution>
            {
                new Resolution { XDpi=150, YDpi=150 },
                new Resolution { XDpi=300, YDpi=300 },
                new Resolution { XDpi=600, YDpi=600 },
            };

            // Six scaling types are offered; NoScalingAtOrigin is not among them.
            capabilities.ScalingTypes = new List<PrintScalingType>
            {
                PrintScalingType.FitToImageableArea,
                PrintScalingType.UniformFillImageableArea,
                PrintScalingType.UniformFillImageableAreaWithAutoRotation,
                PrintScalingType.UniformFitToImageableArea,
                PrintScalingType.UniformFitToImageableAreaWithAutoRotation,
                PrintScalingType.CustomScaling,
            };

            // AutoTray is left out of the output bins, and every other tray is translated through
            // OutputBinDict. Input trays are all translated through InputBinDict.
            capabilities.OutputBins = spec.PrinterSpec.OutputTrays
                .Where(e => e != BrPaperEjectionTray.AutoTray)
                .Select(e => ParamConverter.Convert(ParamConverter.OutputBinDict, e))
                .ToList();

            capabilities.Trays = spec.PrinterSpec.InputTrays
                .Select(e => ParamConverter.Convert(ParamConverter.InputBinDict, e))
                .ToList();

            capabilities.CopyPrintSupport = spec.PrinterSpec.SupportCopyPrint;

            // Label printing needs both the support flag and the Point format. When both hold, the
            // label size and the PrintableLabel media type are appended to the lists built above.
            capabilities.LabelPrintSupport = spec.PrinterSpec.SupportLabelPrint && spec.PrinterSpec.LabelPrintFormats.Contains(BrLabelFormat.Point);
            if (spec.PrinterSpec.SupportLabelPrint && spec.PrinterSpec.LabelPrintFormats.Contains(BrLabelFormat.Point))
            {
                capabilities.LabelPrintSupport = true;
                capabilities.MediaSizes.Add(MediaSize.Marukyuu_Label);
                capabilities.MediaTypes.Add(PrintMediaType.PrintableLabel);
            }
            // A null device constraint stays null.
            capabilities.Constraint = ConvertToPrintConstraint(spec.PrinterSpec.Constraint);

            return capabilities;
        }
        //---------------- End: スキャンの結果からキャパビリティへの変換 --------------------

        private static List<BrMediaSize> CreatetMediaSizeListFromStrList(List<string> sizeList)
        {
            // Each reported name is compared with every dictionary key ignoring case, and the
            // first match is kept. Unknown names are dropped and repeats are kept, so
            // ["iso_a4_210x297mm", "a4"] gives [A4, A4].
            List<BrMediaSize> retList = new List<BrMediaSize>();

            foreach (var t in sizeList)
            {
                var sizeMatch = _paperSizeDict.Where(e => string.Equals(e.Key, t, StringComparison.OrdinalIgnoreCase));
                if (sizeMatch != null && sizeMatch.Count() > 0)
                {
                    var size = sizeMatch.First();
                    retList.Add(size.Value);
                }
            }
            return retList;
        }

        private static List<MediaSize> CreatetMediaSizeListFromBrStoredDeviceInfoParams(BrDeviceSpec deviceSpec)
        {
            List<MediaSize> retList = new List<MediaSize>();

            // Uses the same pairs as ConvertToMediaSize, but sizes without a case here (C5, DL,
            // MONARCH, JENVCHOU3 or YOU4) are skipped instead of becoming A4.
            foreach (var t in deviceSpec.PrinterSpec.SupportMedia)
            {
                MediaSize size;
                switch (t)
                {
                    case BrMediaSize.A3:
                        size = MediaSize.A3;
                        break;
                    case BrMediaSize.A4:
                        size = MediaSize.A4;
                        break;
                    case BrMediaSize.A5:
                        size = MediaSize.A5;
                        break;
                    case BrMediaSize.A6:
                        size = MediaSize.A6;
                        break;
                    case BrMediaSize.B4:
                        size = MediaSize.B4;
                        break;
                    case BrMediaSize.B5:
                        size = MediaSize.B5;
                        break;
                    case BrMediaSize.B6:
                        size = MediaSize.B6;
                        break;
                    case BrMediaSize.JISB4:
                        size = MediaSize.JISB4;
                        break;
                    case BrMediaSize.JISB5:
                        size = MediaSize.JISB5;
                        break;
                    case BrMediaSize.JISB6:
                        size = MediaSize.JISB6;
                        break;
                    case BrMediaSize.LETTER:
                        size = MediaSize.Letter;
                        break;
                    case BrMediaSize.LEGAL:
                        size = MediaSize.Legal;
                        break;
                    case BrMediaSize.LEDGER:
                        size = MediaSize.Ledger;
                        break;
                    case BrMediaSize.POSTCARD:
                        size = MediaSize.Index_4x6;
                        break;
                    case BrMediaSize.EXECUTIVE:
                        size = MediaSize.Executive;
                        break;
                    case BrMediaSize.LEGAL2:
                        size = MediaSize.Legal2;
                        break;
                    case BrMediaSize.HALF_LETTER:
                        size = MediaSize.BrHalfLetter;
                        break;
                    case BrMediaSize.PHOTO_10x15cm:
                        size = MediaSize.BrQuarterLetter;
                        break;
                    case BrMediaSize.HAGAKI:
                        size = MediaSize.Hagaki;
                        break;
                    case BrMediaSize.LBAN:
                        size = MediaSize.Photo_L;
                        break;
                    case BrMediaSize.ICHIGO_FAMILY_MARUKYUU:
                        size = MediaSize.Marukyuu_Label;
                        break;
                    default:
                        continue;
                }
                retList.Add(size);
            }
            // Regional additions, each made only if the size is not already present. Inside East
            // Asia JISB5 is always added and JISB4 only when A3 is listed; in Japan, inkjets also
            // get Hagaki. Example: [A3, A4] on an inkjet in Japan becomes [A3, A4, JISB5, JISB4,
            // Hagaki].
            if (Norvirex.Environment.Current.CreateRegionInfo().InEastAsia(true))
            {
                if (!retList.Contains(MediaSize.JISB5)) retList.Add(MediaSize.JISB5);
                if (retList.Contains(MediaSize.A3) && !retList.Contains(MediaSize.JISB4)) retList.Add(MediaSize.JISB4);
                if (Norvirex.Environment.Current.CreateRegionInfo().InJapan() && deviceSpec.PrinterSpec.PrinterType == BrPrinterModelType.CobraInk)
                {
                    if (!retList.Contains(MediaSize.Hagaki)) retList.Add(MediaSize.Hagaki);
                }
            }
            return retList;
        }

        public static Dictionary<string, object> PMLGetValues(DeviceInfo devInfo, List<string> oids, CancellationToken cancelToken)
        {
            // Sends one PJL request for all OIDs over a new PrintPortController and returns the
            // replies keyed by OID. A connection failure, a semaphore timeout or a write error
            // gives an empty dictionary. Any exception is swallowed, returning whatever was
            // collected so far.
            var result = new Dictionary<string, object>();
            var acquired = false;
            try
            {
                var sendBuf = MakeGetPMLString(oids);
                using (var con = new PrintPortController(cancelToken))
                {
                    con.ReadTimeout = TimeOutTime;
                    con.WriteTimeout = TimeOutTime;
                    if (con.Connect(devInfo))
                    {
                        // Waits at most 60 seconds for the shared semaphore. On timeout nothing is
                        // sent and the empty result is returned.
                        acquired = semaphore?.Wait(60000) == true;
                        if (acquired)
                        {
                            var len = 0;
                            // WriteData may accept fewer bytes than requested, so the loop writes
                            // the rest from the running total; an error (-1) ends the exchange.
                            do
                            {
                                var l = con.WriteData(sendBuf, len, sendBuf.Length - len);
                                if (l < 0)
                                {
                                    return result;
                                }
                                len += l;
                            } while (len < sendBuf.Length);
                            // Pauses for TimeOutTime milliseconds after the request is written,
                            // before reading starts.
                            Thread.Sleep(TimeOutTime);
                            using (var ms = new MemoryStream())
                            {
                                var zeroRead = 0;
                                var l = 0;
                                var lb = new byte[4096];
                                // Reading ends on a negative count or on two empty reads in a row.
                                // Data in between resets the counter, so data, 0, data, 0, 0 reads
                                // both data blocks before stopping.
                                while ((l = con.ReadData(lb, 0, lb.Length)) >= 0)
                                {
                                    if (l == 0)
                                    {
                                        zeroRead++;
                                        if (zeroRead >= 2)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        zeroRead = 0;
                                        ms.Write(lb, 0, l);
                                    }
                                }
                                var resbuf = ms.ToArray();
                                var resstr = Encoding.UTF8.GetString(resbuf, 0, resbuf.Length);
                                // Replies are separated by CRLF followed by a form feed, and empty
                                // pieces are dropped.
                                var resArray = resstr.Split(new string[] { EndLine + "\f" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var resParam in resArray)
                                {
                                    if (resParam.StartsWith("@PJL DINQUIRE"))
                                    {
                                        // A DINQUIRE block holds the OID after the command on its
                                        // first line and the value on its second. A block with no
                                        // second line throws, which the catch turns into an early
                                        // return. Only requested OIDs are kept, and a repeated OID
                                        // makes Add throw in the same way.
                                        var oidLine = resParam.Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[0];
                                        var oid = oidLine.Remove(0, "@PJL DINQUIRE ".Length).Trim();
                                        if (oids.Contains(oid))
                                        {
                                            var value = resParam.Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[1];
                                            {
                                                // Parse order decides the type: "1" becomes an int
                                                // and "true" a bool. A quoted string loses its
                                                // quotes, and anything else is kept as raw text.
                                                if (Int32.TryParse(value, out int intValue))
                                                {
                                                    result.Add(oid, intValue);
                                                }
                                                else if (Boolean.TryParse(value, out bool booleanValue))
                                                {
                                                    result.Add(oid, booleanValue);
                                                }
                                                else if (value.StartsWith("\"") && value.EndsWith("\""))
                                                {
                                                    var stringValue = value.Substring(1, value.Length - 2);
                                                    result.Add(oid, stringValue);
                                                }
                                                else
                                                {
                                                    result.Add(oid, value);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other block is parsed as ASCII-hex PML. Blocks that
                                        // do not parse, or that lack an OID or value, are skipped.
                                        var pml = DmInfoParam.FromAsciiHex(resParam.Trim());
                                        if (pml != null && pml.Oid != null && pml.Value != null)
                                        {
                                            if (oids.Contains(pml.Oid))
                                            {
                                                result.Add(pml.Oid, pml.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The semaphore is released only when this call took it, so a timed-out wait does
                // not raise its count.
                if (acquired)
                {
                    semaphore?.Release();
                }
            }

            return result;
        }

        /// <summary>
        /// A PML number: a SignedInteger reply as is, a String reply as its hex digits less 30
        /// (the device sends digits as text, "31" for 1); null for anything else.
        /// </summary>
        public static int? PMLIntValue(object value)
        {
            // An int passes through unchanged. Null, a bool, a byte array or non-numeric text all
            // give null, so a DINQUIRE reply of "true" does not count as 1.
            return value is int i ? i : Int32.TryParse(value as string, out var s) ? s - 30 : (int?)null;
        }

        /// <summary>
        /// Line ending used both to build the request and to split the reply.
        /// </summary>
        private const string EndLine = "\r\n";
        /// <summary>
        /// Used as the pause in milliseconds after writing, and as the port controller's read and
        /// write timeouts and the USB write timeout.
        /// </summary>
        private const int TimeOutTime = 1000;
        /// <summary>
        /// PJL Universal Exit Language sequence, which MakeGetPMLString puts before and after the
        /// DMINFO lines.
        /// </summary>
        private const string PJL_UEL = "\x1b%-12345X";
        /// <summary>
        /// One DMINFO line carrying a PML request in ASCII hex.
        /// </summary>
        private const string PJL_PML = "@PJL DMINFO ASCIIHEX=\"{0}\"";
        /// <summary>
        /// Static, so its single permit is shared by every PMLGetValues call in the process.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The request is the UEL, then one DMINFO Get line per OID each ending in CRLF, then the
        /// UEL again, all in UTF-8. Two OIDs give UEL, two lines, UEL; an empty list gives just the
        /// two UEL sequences.
        /// </summary>
        private static byte[] MakeGetPMLString(List<string> oids)
        {
            using (var ms = new MemoryStream())
            {
                var line = PJL_UEL;
                byte[] lineBytes = Encoding.UTF8.GetBytes(line);
                ms.Write(lineBytes, 0, lineBytes.Length);
                foreach (var oid in oids)
                {
                    var pml = new DmInfoParam(DmInfoParam.PMLCommandType.Get) { Oid = oid };
                    line = string.Format(PJL_PML, pml.ToAsciiHex()) + EndLine;
                    lineBytes = Encoding.UTF8.GetBytes(line);
                    ms.Write(lineBytes, 0, lineBytes.Length);
                }
                line = PJL_UEL;
                lineBytes = Encoding.UTF8.GetBytes(line);
                ms.Write(lineBytes, 0, lineBytes.Length);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// BRJPC quality types outside these three are skipped by SpecToCapabilities.
        /// </summary>
        private static readonly Dictionary<OID_PrintIPrintInfo.BRJPCInfo.QualityType, PrintPageOutputQuality> _qualityTypeDict = new Dictionary<OID_PrintIPrintInfo.BRJPCInfo.QualityType, PrintPageOutputQuality>()
        {
            { OID_PrintIPrintInfo.BRJPCInfo.QualityType.Normal, PrintPageOutputQuality.Normal },
            { OID_PrintIPrintInfo.BRJPCInfo.QualityType.High, PrintPageOutputQuality.High },
            { OID_PrintIPrintInfo.BRJPCInfo.QualityType.Economy, PrintPageOutputQuality.Eco },
        };

        /// <summary>
        /// Coated paper is offered as GlossyPaper; BRJPC media types not listed are skipped.
        /// </summary>
        private static readonly Dictionary<OID_PrintIPrintInfo.BRJPCInfo.MediaType, PrintMediaType> _mediaTypeDict = new Dictionary<OID_PrintIPrintInfo.BRJPCInfo.MediaType, PrintMediaType>()
        {
            { OID_PrintIPrintInfo.BRJPCInfo.MediaType.CoatedPaper, PrintMediaType.GlossyPaper },
            { OID_PrintIPrintInfo.BRJPCInfo.MediaType.InkjetPaper, PrintMediaType.InkjetPaper },
            { OID_PrintIPrintInfo.BRJPCInfo.MediaType.Label, PrintMediaType.PrintableLabel },
            { OID_PrintIPrintInfo.BRJPCInfo.MediaType.PlainPaper, PrintMediaType.PlainPaper },
        };

        /// <summary>
        /// CreatetMediaSizeListFromStrList matches these keys without regard to case. Several keys
        /// share a size: na_foolscap and om_folio both give LEGAL2, na_5x7 and 2LBAN both give
        /// PHOTO_10x15cm, and JENVCHOU3 and ENVCHOU3 both give JENVCHOU3.
        /// </summary>
        private static readonly Dictionary<string, BrMediaSize> _paperSizeDict = new Dictionary<string, BrMediaSize>
        {
            {"iso_a3_297x420mm", BrMediaSize.A3},
            {"iso_a4_210x297mm", BrMediaSize.A4},
            {"iso_a5_148x210mm", BrMediaSize.A5},
            {"iso_a6_105x148mm", BrMediaSize.A6},
            {"iso_b4_250x353mm", BrMediaSize.B4},
            {"iso_b5_176x250mm", BrMediaSize.B5},
            {"iso_b6_125x176mm", BrMediaSize.B6},
            {"jis_b4_257x364mm", BrMediaSize.JISB4},
            {"jis_b5_182x257mm", BrMediaSize.JISB5},
            {"iso_c5_162x229mm", BrMediaSize.C5},
            {"iso_dl_110x220mm", BrMediaSize.DL},
            {"na_letter_8.5x11in", BrMediaSize.LETTER},
            {"na_legal_8.5x14in", BrMediaSize.LEGAL},
            {"na_ledger_11x17in", BrMediaSize.LEDGER},
            {"na_executive_7.25x10.5in", BrMediaSize.EXECUTIVE},
            {"na_5x7_5x7in", BrMediaSize.PHOTO_10x15cm},
            {"na_index-4x6_4x6in", BrMediaSize.POSTCARD},
            {"na_foolscap_8.5x13in", BrMediaSize.LEGAL2},
            {"na_monarch_3.875x7.5in", BrMediaSize.MONARCH},
            {"oe_photo-l_3.5x5in", BrMediaSize.LBAN},
            {"om_folio_210x330mm", BrMediaSize.LEGAL2},
            {"jpn_hagaki_100x148mm", BrMediaSize.HAGAKI},
            {"jpn_chou3_120x235mm", BrMediaSize.JENVCHOU3},
            {"jpn_you4_105x235mm", BrMediaSize.YOU4},

            // extend
            { "A3", BrMediaSize.A3 },
            { "A4", BrMediaSize.A4 },
            { "A5", BrMediaSize.A5 },
            { "A6", BrMediaSize.A6 },
            { "B5", BrMediaSize.B5 },
            { "JISB4", BrMediaSize.JISB4 },
            { "JISB5", BrMediaSize.JISB5 },
            { "JISB6", BrMediaSize.JISB6 },
            { "C5", BrMediaSize.C5 },
            { "DL", BrMediaSize.DL },
            { "LETTER", BrMediaSize.LETTER },
            { "LEGAL", BrMediaSize.LEGAL },
            { "LEDGER", BrMediaSize.LEDGER },
            { "MONARCH", BrMediaSize.MONARCH },
            { "EXECUTIVE", BrMediaSize.EXECUTIVE },
            { "POSTCARD", BrMediaSize.POSTCARD },
            { "2LBAN", BrMediaSize.PHOTO_10x15cm },
            { "LBAN", BrMediaSize.LBAN },
            { "HAGAKI", BrMediaSize.HAGAKI },
            { "W_HAGAKI", BrMediaSize.OUFUKU_HAGAKI },
            { "JENVCHOU3", BrMediaSize.JENVCHOU3 },
            { "ENVCHOU3", BrMediaSize.JENVCHOU3 },
            { "ENVYOU4", BrMediaSize.YOU4 },
        };
    }
}
