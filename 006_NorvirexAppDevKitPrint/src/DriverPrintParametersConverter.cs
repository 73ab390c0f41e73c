/*
 * Translates between a Windows print queue's driver capabilities (System.Printing) and the kit's
 * own PrintCapabilities and PrintTicket types, in both directions. A converter is built either
 * from a live RENTANIXPrintQueue, which supplies its capabilities XML and System.Printing
 * capabilities, or by RestoreConverter from a DriverPrintExtendedData snapshot that
 * CreateExtraData produced earlier. GetPrintCapabilities derives the kit-side capability set from
 * those sources, and the two Validate methods check jobs and tickets against it. CreatePrintTicket
 * goes the other way: it starts from the queue's default ticket, maps fields back through the
 * static tables in PredefinedParametersDictionary, and has the queue merge in media size and type.
 */
using Norvirex.AppDevKit.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Printing;
using System.IO;
using System.Xml.XPath;
using System.Xml.Linq;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Holds three capability views of one queue plus the raw XML they came from.
    /// _customCapabilities and _defaultCapabilities must both be set before GetPrintCapabilities
    /// runs, because it reads both.
    /// </summary>
    internal class DriverPrintParametersConverter
    {
        #region Fields

        /// <summary>
        /// Driver capabilities for the default ticket. They supply resolutions, trays, output
        /// qualities, colors and the maximum copy count.
        /// </summary>
        private System.Printing.PrintCapabilities _defaultCapabilities;
        /// <summary>
        /// Kit-side capability set. Every check in ValidatePrintJobParam and ValidatePrintTicket
        /// reads it.
        /// </summary>
        private PrintCapabilities _rentanixCapabilities;
        /// <summary>
        /// Parsed from _xmlCapabilities. It supplies media sizes, media types and duplex entries,
        /// and GetCustomXPSMediaSize and GetCustomXPSMediaType search it.
        /// </summary>
        private CustomXPSPrintCapabilities _customCapabilities;
        /// <summary>
        /// Raw capabilities XML, kept so CreateExtraData can store it and RestoreConverter can
        /// parse it again into System.Printing capabilities.
        /// </summary>
        private string _xmlCapabilities;

        #endregion Fields

        #region Properties
        /// <summary>
        /// CreateDriverMediaSize looks the queue up again by this name, so it must name a queue the
        /// local print server can find.
        /// </summary>
        internal string PrintQueueName { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The queue is read twice, once as XML for the custom parse and once as a System.Printing
        /// object. Both assignments must come before GetPrintCapabilities, which reads both fields.
        /// </summary>
        internal DriverPrintParametersConverter(RENTANIXPrintQueue queue)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("PrintQueue must have value.");
            }
            // The XML bytes are decoded as UTF-8 into _xmlCapabilities before parsing, and the
            // stream is disposed at the end of the block.
            using (MemoryStream stream = queue.GetPrintCapabilitiesAsXml(queue.DefaultPrintTicket))
            {
                _xmlCapabilities = Encoding.UTF8.GetString(stream.ToArray());
                _customCapabilities = CustomXPSPrintCapabilities.Parse(_xmlCapabilities);
            }
            _defaultCapabilities = queue.GetPrintCapabilities(queue.DefaultPrintTicket);
            _rentanixCapabilities = GetPrintCapabilities();
            PrintQueueName = queue.FullName;
        }

        /// <summary>
        /// Used only by RestoreConverter, which assigns every field itself.
        /// </summary>
        private DriverPrintParametersConverter() { }

        /// <summary>
        /// Rebuilds a converter without reading a queue. The kit capabilities are taken as given
        /// rather than recomputed, so validation uses whatever caps the caller passes. extraXmlData
        /// is expected to be a serialized DriverPrintExtendedData.
        /// </summary>
        internal static DriverPrintParametersConverter RestoreConverter(PrintCapabilities caps, string extraXmlData)
        {
            DriverPrintExtendedData exData = SerializableObject.DeserializeFrom<DriverPrintExtendedData>(extraXmlData);
            DriverPrintParametersConverter converter = new DriverPrintParametersConverter();
            converter._rentanixCapabilities = caps;
            // The System.Printing capabilities are parsed from the same stored XML that the custom
            // capabilities came from.
            converter._defaultCapabilities = exData.GetPrintCapabilities();
            converter._customCapabilities = exData.CustomXPSCapabilities;
            converter._xmlCapabilities = exData.PrintQueueCapabilities;
            converter.PrintQueueName = exData.QueueName;
            return converter;
        }

        #endregion Constructor
        #region Methods

        /// <summary>
        /// Media sizes, media types and duplex come from the custom XPS parse. Resolutions, trays,
        /// colors, qualities and copy count come from the System.Printing capabilities. The
        /// remaining fields are fixed values.
        /// </summary>
        internal PrintCapabilities GetPrintCapabilities()
        {
            PrintCapabilities capabilities = new PrintCapabilities();
            capabilities.MediaSizes = ConvertToRENTANIXMediaSize(_customCapabilities.MediaSizes);
            capabilities.MediaTypes = ConvertToRENTANIXMediaType(_customCapabilities.MediaTypes);
            capabilities.DuplexSupport = IsDuplexSupported(_customCapabilities.Duplex);
            capabilities.Resolutions = ConvertToRENTANIXResolution(_defaultCapabilities.PageResolutionCapability);
            capabilities.Trays = ConvertToRENTANIXTray(_defaultCapabilities.InputBinCapability);
            capabilities.PageOutputQualities = ConvertToRENTANIXOutputQuality(_defaultCapabilities.OutputQualityCapability);
            // When the driver reports only Normal quality, the quality list is derived from
            // resolutions instead. For example, driver resolutions 300x300 and 600x600 give
            // [Draft, Normal].
            if (ShouldMappingPageResolutionToOutputQuality())
            {
                capabilities.PageOutputQualities = ConvertToRENTANIXOutputQuality(_defaultCapabilities.PageResolutionCapability);
            }
            // True when at least one custom media size entry is flagged borderless.
            capabilities.BorderlessSupport = _customCapabilities.MediaSizes.Where(e => e.Borderless == true).Count() > 0;
            capabilities.Colors = ConvertToRENTANIXColor(_defaultCapabilities.OutputColorCapability);
            // Falls back to 99 when the driver reports no maximum.
            capabilities.MaxCopyCount = _defaultCapabilities.MaxCopyCount != null ? _defaultCapabilities.MaxCopyCount.Value : 99;
            capabilities.SecurePrintSupport = false;
            capabilities.EconoModeSupport = false;
            // From here on the values do not depend on the driver.
            capabilities.PrintableFileTypes = new List<FileType>() { FileType.Image, FileType.PDF };
            capabilities.Layouts = new List<PrintLayout>() { PrintLayout.Layout_1in1, PrintLayout.Layout_2in1, PrintLayout.Layout_4in1, PrintLayout.Layout_9in1, PrintLayout.Layout_16in1 };
            capabilities.LayoutDirections = new List<PrintLayoutDirection>() { PrintLayoutDirection.RightThenBottom, PrintLayoutDirection.BottomThenRight };
            capabilities.ScalingTypes = new List<PrintScalingType>()
            {
                PrintScalingType.NoScalingAtOrigin,
                PrintScalingType.FitToImageableArea,
                PrintScalingType.UniformFillImageableArea,
                PrintScalingType.UniformFillImageableAreaWithAutoRotation,
                PrintScalingType.UniformFitToImageableArea,
                PrintScalingType.UniformFitToImageableAreaWithAutoRotation,
                PrintScalingType.UniformFitToPhysicalArea,
                PrintScalingType.UniformFitToPhysicalAreaWithAutoRotation
            };
            // This list is non-empty, so ValidatePrintJobParam rejects every encoding except Auto.
            capabilities.Encodings = new List<PrintEncoding> { PrintEncoding.Auto };
            // A null list makes ValidatePrintJobParam skip its output bin check.
            capabilities.OutputBins = null;
            capabilities.MinCustomMediaSize = null;
            capabilities.MaxCustomMediaSize = null;
            capabilities.CopyPrintSupport = false;
            return capabilities;
        }

        /// <summary>
        /// Collects what RestoreConverter needs: the queue name, the raw capabilities XML and the
        /// parsed custom capabilities. The given default ticket is stored as UTF-8 XML and can be
        /// read back through GetDefaultPrintTicket.
        /// </summary>
        internal DriverPrintExtendedData CreateExtraData(System.Printing.PrintTicket defaultTicket)
        {
            DriverPrintExtendedData extData = new DriverPrintExtendedData();
            extData.QueueName = this.PrintQueueName;
            extData.PrintQueueDefaultTicket = Encoding.UTF8.GetString(defaultTicket.GetXmlStream().ToArray());
            extData.PrintQueueCapabilities = _xmlCapabilities;
            extData.CustomXPSCapabilities = _customCapabilities;
            return extData;
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, appending one line per
        /// failure to validationDetail. It returns false if any check failed. Because it appends
        /// with +=, one string can collect the output of this method and of ValidatePrintTicket.
        /// </summary>
        internal bool ValidatePrintJobParam(PrintJob job, ref string validationDetail)
        {
            bool result = true;
            if (!_rentanixCapabilities.DuplexSupport && job.PrintDuplex != Duplex.Simplex)
            {
                validationDetail += string.Format("[PrintDuplex] : {0} is not supported. Check DuplexSupport on PrintCapabilities.", job.PrintDuplex) + System.Environment.NewLine;
                result = false;
            }
            // A copy count equal to the maximum passes. With MaxCopyCount 99, a Copy of 100 fails.
            if (_rentanixCapabilities.MaxCopyCount < job.Copy)
            {
                validationDetail += string.Format("[Copy] : {0} is over MaxCopyCount. Check MaxCopyCount on PrintCapabilities.", job.Copy) + System.Environment.NewLine;
                result = false;
            }
            // An empty Encodings list means there is no restriction.
            if (_rentanixCapabilities.Encodings.Count > 0 && !_rentanixCapabilities.Encodings.Contains(job.Encoding))
            {
                validationDetail += string.Format("[Encoding] : {0} is not supported. Check Encodings on PrintCapabilities.", job.Encoding) + System.Environment.NewLine;
                result = false;
            }
            if (_rentanixCapabilities.OutputBins != null && _rentanixCapabilities.OutputBins.Count > 0 && !_rentanixCapabilities.OutputBins.Contains(job.OutputBin))
            {
                validationDetail += string.Format("[OutputBin] : {0} is not supported. Check OutputBins on PrintCapabilities.", job.OutputBin) + System.Environment.NewLine;
                result = false;
            }
            if (!_rentanixCapabilities.EconoModeSupport && job.EconoMode)
            {
                validationDetail += "[EconoMode] : Parameter is not supported. Check EconoModeSupport on PrintCapabilities." + System.Environment.NewLine;
                result = false;
            }
            // This reads CopyPrint from the job's DefaultTicket. With capabilities from
            // GetPrintCapabilities, CopyPrintSupport is false, so a true CopyPrint fails here.
            if (!_rentanixCapabilities.CopyPrintSupport && job.DefaultTicket.CopyPrint)
            {
                validationDetail += "[CopyPrint] : Parameter is not supported. Check CopyPrintSupport on PrintCapabilities." + System.Environment.NewLine;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Collects failures the same way as ValidatePrintJobParam. Most list checks treat an empty
        /// list as no restriction. The Resolutions, ScalingTypes, Layouts and LayoutDirections
        /// checks have no such guard, so an empty list there rejects every value.
        /// </summary>
        internal bool ValidatePrintTicket(PrintTicket rentanixTicket, ref string validationDetail)
        {
            bool result = true;
            // The size must be listed and must also have a custom entry with the same borderless
            // flag. For example, A4 listed only without borders fails when Borderless is true. The
            // whole check is skipped when MediaSizes is empty.
            if (_rentanixCapabilities.MediaSizes.Count > 0 &&
                (!_rentanixCapabilities.MediaSizes.Contains(rentanixTicket.PagePaper.SizeType) || GetCustomXPSMediaSize(rentanixTicket.PagePaper.SizeType, rentanixTicket.PagePaper.Borderless) == null))
            {
                validationDetail += string.Format("[PagePaper.SizeType] : {0} is not supported. Check MediaSizes on PrintCapabilities", rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                result = false;
            }
            if (_rentanixCapabilities.MediaTypes.Count > 0 && !_rentanixCapabilities.MediaTypes.Contains(rentanixTicket.MediaType))
            {
                validationDetail += string.Format("[MediaType] : {0} is not supported. Check MediaTypes on PrintCapabilities.", rentanixTicket.MediaType) + System.Environment.NewLine;
                result = false;
            }
            if (_rentanixCapabilities.Colors.Count > 0 && !_rentanixCapabilities.Colors.Contains(rentanixTicket.Color))
            {
                validationDetail += string.Format("[Color] : {0} is not supported. Check Colors on PrintCapabilities.", rentanixTicket.Color) + System.Environment.NewLine;
                result = false;
            }
            // Compares DPI values, not object identity. GetPrintCapabilities never leaves
            // Resolutions empty, because it falls back to 600x600.
            if (!IsResolutionContained(_rentanixCapabilities.Resolutions, rentanixTicket.PageInputResolution))
            {
                validationDetail += string.Format("[PageInputResolution] : {0} is not supported. Check Resolutions on PrintCapabilities.", rentanixTicket.PageInputResolution) + System.Environment.NewLine;
                result = false;
            }
            // AutoTray is accepted whatever the Trays list holds.
            if (rentanixTicket.Tray != PrintInputTray.AutoTray && _rentanixCapabilities.Trays.Count > 0 && !_rentanixCapabilities.Trays.Contains(rentanixTicket.Tray))
            {
                validationDetail += string.Format("[Tray] : {0} is not supported. Check Trays on PrintCapabilities.", rentanixTicket.Tray) + System.Environment.NewLine;
                result = false;
            }
            // When the quality list contains Eco, a Draft request is accepted without checking
            // whether Draft is listed. Otherwise the requested quality must be listed.
            if (_rentanixCapabilities.PageOutputQualities.Count > 0 &&
                _rentanixCapabilities.PageOutputQualities.Contains(PrintPageOutputQuality.Eco) &&
                rentanixTicket.PageOutputQuality == PrintPageOutputQuality.Draft)
            {
                // Eco is available.
            }
            else if (_rentanixCapabilities.PageOutputQualities.Count > 0 && !_rentanixCapabilities.PageOutputQualities.Contains(rentanixTicket.PageOutputQuality))
            {
                validationDetail += string.Format("[PageOutputQuality] : {0} is not supported. Check PageOutputQualities on PrintCapabilities.", rentanixTicket.PageOutputQuality) + System.Environment.NewLine;
                result = false;
            }
            if (!this._rentanixCapabilities.ScalingTypes.Contains(rentanixTicket.PageScale.ScalingType))
            {
                validationDetail += string.Format("[PageScale.ScalingType] : {0} is not supported. Check ScalingTypes on PrintCapabilities.", rentanixTicket.PageScale.ScalingType) + System.Environment.NewLine;
                result = false;
            }
            if (!_rentanixCapabilities.Layouts.Contains(rentanixTicket.Layout))
            {
                validationDetail += string.Format("[Layout] : {0} is not supported. Check Layouts on PrintCapabilities.", rentanixTicket.Layout) + System.Environment.NewLine;
                result = false;
            }
            if (!_rentanixCapabilities.LayoutDirections.Contains(rentanixTicket.LayoutDirection))
            {
                validationDetail += string.Format("[LayoutDirection] : {0} is not supported. Check LayoutDirections on PrintCapabilities.", rentanixTicket.LayoutDirection) + System.Environment.NewLine;
                result = false;
            }
            if (!_rentanixCapabilities.CopyPrintSupport && rentanixTicket.CopyPrint)
            {
                validationDetail += "[CopyPrint] : CopyPrint is not supported. Check CopyPrintSupport on PrintCapabilities." + System.Environment.NewLine;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Overwrites fields of queue.DefaultPrintTicket in this order: job settings, page order,
        /// orientation, resolution, quality, color, tray, then media through MergeCustomProperties.
        /// Each table lookup scans for a matching value and assigns its key. A value with no table
        /// entry leaves that field as the default ticket had it.
        /// </summary>
        internal System.Printing.PrintTicket CreatePrintTicket(PrintTicket rentanixTicket, DriverPrintJobParameters jobParam, RENTANIXPrintQueue queue)
        {
            System.Printing.PrintTicket ticket = queue.DefaultPrintTicket;
            if (jobParam != null)
            {
                // Skipped entirely when jobParam is null, which keeps the default copy count,
                // collation and duplexing.
                ticket.CopyCount = jobParam.CopyCount;
                ticket.Collation = jobParam.Collate ? Collation.Collated : Collation.Uncollated;
                // Reverse lookup from kit duplex to driver duplexing. For example, FlipOnShortEdge
                // gives TwoSidedShortEdge.
                foreach (var d in DriverPrintParametersConverter.PredefinedParametersDictionary.DuplexTable)
                {
                    if (d.Value == jobParam.PrintDuplex)
                    {
                        ticket.Duplexing = d.Key;
                        break;
                    }
                }
            }
            // One-sided output forces Standard page order, including when duplexing was left at
            // the default ticket's value.
            if (ticket.Duplexing == Duplexing.OneSided)
            {
                ticket.PageOrder = PageOrder.Standard;
            }
            // Orientation is always set to portrait, whatever the kit ticket holds.
            ticket.PageOrientation = PageOrientation.Portrait;
            // In this mode the requested quality picks the resolution. For example, Draft maps to
            // the 300x300 key, and the driver's own PageResolution with X 300 and Y 300 is
            // assigned. If the driver lists no such resolution, the default ticket's resolution
            // stays.
            if (this.ShouldMappingPageResolutionToOutputQuality())
            {
                foreach (var r in DriverPrintParametersConverter.PredefinedParametersDictionary.PageResolutionToOutputQualityTable)
                {
                    if (rentanixTicket.PageOutputQuality == r.Value)
                    {
                        foreach (var defaultRes in _defaultCapabilities.PageResolutionCapability)
                        {
                            if (defaultRes.X == r.Key.X && defaultRes.Y == r.Key.Y)
                            {
                                ticket.PageResolution = defaultRes;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the ticket's input resolution is applied directly as X and Y DPI.
                ticket.PageResolution = new PageResolution(rentanixTicket.PageInputResolution.XDpi, rentanixTicket.PageInputResolution.YDpi);
            }
            // Runs in both modes. OutputQualityTable has no entry for Eco, so an Eco request
            // leaves OutputQuality unchanged.
            foreach (var q in DriverPrintParametersConverter.PredefinedParametersDictionary.OutputQualityTable)
            {
                if (rentanixTicket.PageOutputQuality == q.Value)
                {
                    ticket.OutputQuality = q.Key;
                    break;
                }
            }
            foreach (var c in DriverPrintParametersConverter.PredefinedParametersDictionary.ColorTable)
            {
                if (rentanixTicket.Color == c.Value)
                {
                    ticket.OutputColor = c.Key;
                    break;
                }
            }
            // Only AutoTray and ManualTray have bin entries, so any other tray leaves InputBin
            // unchanged.
            foreach (var i in DriverPrintParametersConverter.PredefinedParametersDictionary.InputTrayTable)
            {
                if (rentanixTicket.Tray == i.Value)
                {
                    ticket.InputBin = i.Key;
                    break;
                }
            }

            // Media size and type are applied last, and the queue's merged result replaces the
            // ticket.
            ticket = MergeCustomProperties(rentanixTicket, ticket, queue);
            return ticket;
        }

        /// <summary>
        /// True only when the driver lists exactly one output quality and it is Normal. Quality is
        /// then expressed through the 300, 600 and 1200 DPI entries of
        /// PageResolutionToOutputQualityTable.
        /// </summary>
        private bool ShouldMappingPageResolutionToOutputQuality()
        {
            return this._defaultCapabilities.OutputQualityCapability.Count == 1
                && this._defaultCapabilities.OutputQualityCapability[0] == OutputQuality.Normal;
        }

        /// <summary>
        /// With no matching custom entry, an empty CustomXPSMediaSize is used instead of null, so
        /// CreateDriverMediaSize still runs.
        /// </summary>
        internal DriverMediaSize GetMediaSize(Norvirex.AppDevKit.Common.MediaSize ms, bool borderless)
        {
            CustomXPSMediaSize customMediaSize = GetCustomXPSMediaSize(ms, borderless);
            if (customMediaSize == null)
            {
                customMediaSize = new CustomXPSMediaSize();
            }
            return CreateDriverMediaSize(customMediaSize);
        }
        /// <summary>
        /// Builds a ticket holding only media size and media type; either may be null when the
        /// custom capabilities have no match. If CreateTicket returns a ticket, the queue merges
        /// and validates it over the current ticket and the validated result is returned; otherwise
        /// the ticket is returned unchanged.
        /// </summary>
        private System.Printing.PrintTicket MergeCustomProperties(PrintTicket rentanixTicket, System.Printing.PrintTicket ticket, RENTANIXPrintQueue queue) 
        {
            CustomXPSPrintTicket customXPSPrintTicket = new CustomXPSPrintTicket();
            customXPSPrintTicket.MediaSize = GetCustomXPSMediaSize(rentanixTicket.PagePaper.SizeType, rentanixTicket.PagePaper.Borderless);
            customXPSPrintTicket.MediaType = GetCustomXPSMediaType(rentanixTicket.MediaType);
            System.Printing.PrintTicket customFeature = customXPSPrintTicket.CreateTicket();
            if (customFeature != null)
            {
                var result = queue.MergeAndValidatePrintTicket(ticket, customFeature);
                return result.ValidatedPrintTicket;
            }

            return ticket;
        }

        /// <summary>
        /// Linear search that matches on XDpi and YDpi. An empty list returns false.
        /// </summary>
        private static bool IsResolutionContained(List<Resolution> resolutions, Resolution res)
        {
            foreach (Resolution r in resolutions)
            {
                if (r.XDpi == res.XDpi && r.YDpi == res.YDpi)
                {
                    return true;
                }
            }
            return false;
        }

        #region XPS Capability to RENTANIX Capability

        /// <summary>
        /// Drops NotSupported and duplicates, keeping first-seen order. For example, a bordered A4
        /// entry and a borderless A4 entry collapse into one A4.
        /// </summary>
        private static List<MediaSize> ConvertToRENTANIXMediaSize(List<CustomXPSMediaSize> ms)
        {
            List<MediaSize> mss = new List<MediaSize>();
            foreach (CustomXPSMediaSize s in ms)
            {
                MediaSize mediaSizeType = s.MediaSizeType;
                if (mediaSizeType != MediaSize.NotSupported && !mss.Contains(mediaSizeType))
                {
                    mss.Add(mediaSizeType);
                }
            }
            return mss;
        }

        /// <summary>
        /// Removes duplicates only; every media type value is kept.
        /// </summary>
        private static List<PrintMediaType> ConvertToRENTANIXMediaType(List<CustomXPSMediaType> mt)
        {
            List<PrintMediaType> mts = new List<PrintMediaType>();
            foreach (CustomXPSMediaType type in mt)
            {
                PrintMediaType pmt = type.MediaType;
                if (!mts.Contains(pmt))
                {
                    mts.Add(pmt);
                }
            }
            return mts;
        }

        /// <summary>
        /// True only when some entry is two-sided and not manual, so manual duplex entries alone
        /// give false. An empty sequence gives false.
        /// </summary>
        private static bool IsDuplexSupported(IEnumerable<CustomXPSDuplex> dups)
        {
            foreach (var d in dups)
            {
                if (d.DuplexType != Duplex.Simplex && !d.Manual)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entries missing X or Y are skipped. If none remain, a single 600x600 entry is added so
        /// the list is never empty.
        /// </summary>
        private static List<Resolution> ConvertToRENTANIXResolution(IEnumerable<System.Printing.PageResolution> resos)
        {
            List<Resolution> ress = new List<Resolution>();
            foreach (var r in resos)
            {
                if (r.X != null && r.Y != null)
                {
                    ress.Add(new Resolution() { XDpi = r.X.Value, YDpi = r.Y.Value });
                }
            }
            if (ress.Count < 1)
            {
                ress.Add(new Resolution() { XDpi = 600, YDpi = 600 });
            }
            return ress;
        }

        /// <summary>
        /// Bins with no entry in InputTrayTable are dropped, which leaves only AutoSelect and
        /// Manual. Duplicates are not removed.
        /// </summary>
        private static List<PrintInputTray> ConvertToRENTANIXTray(IEnumerable<InputBin> bins)
        {
            List<PrintInputTray> trays = new List<PrintInputTray>();
            foreach (var b in bins)
            {
                if (DriverPrintParametersConverter.PredefinedParametersDictionary.InputTrayTable.ContainsKey(b))
                {
                    trays.Add(DriverPrintParametersConverter.PredefinedParametersDictionary.InputTrayTable[b]);
                }
            }
            return trays;
        }

        /// <summary>
        /// Maps through OutputQualityTable, skipping unmapped values and duplicates.
        /// </summary>
        private static List<PrintPageOutputQuality> ConvertToRENTANIXOutputQuality(IEnumerable<OutputQuality> outs)
        {
            List<PrintPageOutputQuality> oqs = new List<PrintPageOutputQuality>();
            foreach (var q in outs)
            {
                if (DriverPrintParametersConverter.PredefinedParametersDictionary.OutputQualityTable.ContainsKey(q))
                {
                    PrintPageOutputQuality oq = DriverPrintParametersConverter.PredefinedParametersDictionary.OutputQualityTable[q];
                    if (!oqs.Contains(oq))
                    {
                        oqs.Add(oq);
                    }
                }
            }
            return oqs;
        }

        /// <summary>
        /// Compares each driver resolution with the table keys by X and Y only. For example,
        /// 600x600 and 1200x1200 give [Normal, High], while 720x720 adds nothing.
        /// </summary>
        private static List<PrintPageOutputQuality> ConvertToRENTANIXOutputQuality(IEnumerable<System.Printing.PageResolution> resolutions)
        {
            List<PrintPageOutputQuality> oqs = new List<PrintPageOutputQuality>();
            foreach (var r in resolutions)
            {
                foreach (var d in DriverPrintParametersConverter.PredefinedParametersDictionary.PageResolutionToOutputQualityTable.Keys)
                {
                    if (r.X == d.X && r.Y == d.Y)
                    {
                        PrintPageOutputQuality oq = DriverPrintParametersConverter.PredefinedParametersDictionary.PageResolutionToOutputQualityTable[d];
                        if (!oqs.Contains(oq))
                        {
                            oqs.Add(oq);
                        }
                    }
                }
            }
            return oqs;
        }

        /// <summary>
        /// True when any size is JapanLPhoto, Japan2LPhoto or NorthAmerica4x6. Entries with a null
        /// name are skipped.
        /// </summary>
        private static bool IsInkjetModel(IEnumerable<PageMediaSize> mediaSizes)
        {
            foreach (var size in mediaSizes)
            {
                if (size.PageMediaSizeName != null
                    && (size.PageMediaSizeName == PageMediaSizeName.Japan2LPhoto
                    || size.PageMediaSizeName == PageMediaSizeName.JapanLPhoto
                    || size.PageMediaSizeName == PageMediaSizeName.NorthAmerica4x6))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unmapped colors are dropped. BlackAndWhite is added when nothing maps, so the list is
        /// never empty.
        /// </summary>
        private static List<PrintColor> ConvertToRENTANIXColor(IEnumerable<OutputColor> cs)
        {
            List<PrintColor> colors = new List<PrintColor>();
            foreach (var c in cs)
            {
                if (DriverPrintParametersConverter.PredefinedParametersDictionary.ColorTable.ContainsKey(c))
                {
                    colors.Add(DriverPrintParametersConverter.PredefinedParametersDictionary.ColorTable[c]);
                }
            }
            if (colors.Count < 1)
            {
                colors.Add(PrintColor.BlackAndWhite);
            }
            return colors;
        }

        /// <summary>
        /// Looks up the live queue by PrintQueueName, so a restored converter also needs that queue
        /// to exist. It returns null when the queue is not found.
        /// </summary>
        private DriverMediaSize CreateDriverMediaSize(CustomXPSMediaSize customMediaSize)
        {
            CustomXPSPrintTicket xpsTicket = new CustomXPSPrintTicket();
            xpsTicket.MediaSize = customMediaSize;
            System.Printing.PrintTicket customTicket = xpsTicket.CreateTicket();

            var server = RENTANIXPrintServer.CreateServer();
            var queue = server.GetPrintQueue(PrintQueueName);
            if (queue == null)
            {
                return null;
            }

            // A ticket holding only the media size is merged onto the queue default, and
            // capabilities are read for the validated result. Width and height are taken from the
            // validated ticket.
            var result = queue.MergeAndValidatePrintTicket(queue.DefaultPrintTicket, customTicket);
            var cap = queue.GetPrintCapabilities(result.ValidatedPrintTicket);
            // Without an imageable area, an empty DriverMediaSize is returned.
            if (cap.PageImageableArea == null)
            {
                return new DriverMediaSize();
            }
            else
            {
                // For borderless sizes the origin is negated. For example, an origin width of 50
                // becomes -50.
                return new DriverMediaSize(
                    result.ValidatedPrintTicket.PageMediaSize.Width.Value,
                    result.ValidatedPrintTicket.PageMediaSize.Height.Value,
                    customMediaSize.Borderless ? -cap.PageImageableArea.OriginWidth : cap.PageImageableArea.OriginWidth,
                    customMediaSize.Borderless ? -cap.PageImageableArea.OriginHeight : cap.PageImageableArea.OriginHeight);
            }
        }

        #endregion XPS Capability to RENTANIX Capability

        /// <summary>
        /// Returns the first entry matching both size type and borderless flag, skipping null
        /// entries, or null when none matches. Validation, GetMediaSize and MergeCustomProperties
        /// all rely on it.
        /// </summary>
        internal CustomXPSMediaSize GetCustomXPSMediaSize(Norvirex.AppDevKit.Common.MediaSize ms, bool borderless)
        {
            foreach (CustomXPSMediaSize size in _customCapabilities.MediaSizes)
            {
                if (size != null && size.MediaSizeType == ms && size.Borderless == borderless)
                {
                    return size;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry with the requested type, or null; a null leaves media type unset
        /// in the merged custom ticket.
        /// </summary>
        private CustomXPSMediaType GetCustomXPSMediaType(PrintMediaType md)
        {
            foreach (CustomXPSMediaType type in _customCapabilities.MediaTypes)
            {
                if (type.MediaType == md)
                {
                    return type;
                }
            }
            return null;
        }

        #endregion Methhods

        #region Nested Clases

        /// <summary>
        /// DataContract snapshot written by CreateExtraData and read by RestoreConverter. The
        /// ticket and capabilities are kept as XML strings so they can be parsed back into
        /// System.Printing objects.
        /// </summary>
        [DataContract]
        internal class DriverPrintExtendedData
        {
            #region Properties

            [DataMember]
            public string QueueName { get; set; }

            [DataMember]
            public string PrintQueueDefaultTicket { get; set; }

            [DataMember]
            public string PrintQueueCapabilities { get; set; }

            [DataMember]
            public CustomXPSPrintCapabilities CustomXPSCapabilities { get; set; }

            #endregion Properties

            #region Constructors

            public DriverPrintExtendedData() { }

            #endregion Constructors

            /// <summary>
            /// Parses the stored ticket XML as UTF-8. The stream is disposed once the constructor
            /// has read it.
            /// </summary>
            public System.Printing.PrintTicket GetDefaultPrintTicket()
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(PrintQueueDefaultTicket)))
                {
                    return new System.Printing.PrintTicket(stream);
                }
            }

            /// <summary>
            /// Parses the stored capabilities XML; RestoreConverter uses this to rebuild
            /// _defaultCapabilities.
            /// </summary>
            public System.Printing.PrintCapabilities GetPrintCapabilities()
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(PrintQueueCapabilities)))
                {
                    return new System.Printing.PrintCapabilities(stream);
                }
            }

            /// <summary>
            /// MemoryStream.ToArray returns the whole buffer whatever the stream's position, so the
            /// caller need not rewind.
            /// </summary>
            public void SetDefaultPrintTicket(MemoryStream stream)
            {
                byte[] buf = stream.ToArray();
                PrintQueueDefaultTicket = Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>
        /// Each table maps a System.Printing key to a kit value. The converters read key to value,
        /// while CreatePrintTicket scans for a value and takes its key, so a value repeated within
        /// a table would resolve to whichever entry the scan reaches first.
        /// </summary>
        internal static class PredefinedParametersDictionary
        {
            internal static Dictionary<PageMediaSizeName, MediaSize> MediaSizeTable = new Dictionary<PageMediaSizeName, MediaSize>()
            {
                {PageMediaSizeName.ISOA0, MediaSize.A0},
                {PageMediaSizeName.ISOA1, MediaSize.A1},
                {PageMediaSizeName.ISOA2, MediaSize.A2},
                {PageMediaSizeName.ISOA3, MediaSize.A3},
                {PageMediaSizeName.ISOA4, MediaSize.A4},
                {PageMediaSizeName.ISOA5, MediaSize.A5},
                {PageMediaSizeName.ISOA6, MediaSize.A6},
                {PageMediaSizeName.ISOA7, MediaSize.A7},
                {PageMediaSizeName.ISOA8, MediaSize.A8},
                {PageMediaSizeName.ISOA9, MediaSize.A9},
                {PageMediaSizeName.ISOA10, MediaSize.A10},
                {PageMediaSizeName.ISOB0, MediaSize.B0},
                {PageMediaSizeName.ISOB1, MediaSize.B1},
                {PageMediaSizeName.ISOB2, MediaSize.B2},
                {PageMediaSizeName.ISOB3, MediaSize.B3},
                {PageMediaSizeName.ISOB4, MediaSize.B4},
                {PageMediaSizeName.ISOB7, MediaSize.B7},
                {PageMediaSizeName.ISOB8, MediaSize.B8},
                {PageMediaSizeName.ISOB9, MediaSize.B9},
                {PageMediaSizeName.ISOB10, MediaSize.B10},
                {PageMediaSizeName.JISB0, MediaSize.JISB0},
                {PageMediaSizeName.JISB1, MediaSize.JISB1},
                {PageMediaSizeName.JISB2, MediaSize.JISB2},
                {PageMediaSizeName.JISB3, MediaSize.JISB3},
                {PageMediaSizeName.JISB4, MediaSize.JISB4},
                {PageMediaSizeName.JISB5, MediaSize.JISB5},
                {PageMediaSizeName.JISB6, MediaSize.JISB6},
                {PageMediaSizeName.JISB7, MediaSize.JISB7},
                {PageMediaSizeName.JISB8, MediaSize.JISB8},
                {PageMediaSizeName.JISB9, MediaSize.JISB9},
                {PageMediaSizeName.JISB10, MediaSize.JISB10},
                {PageMediaSizeName.ISOC0, MediaSize.C0},
                {PageMediaSizeName.ISOC1, MediaSize.C1},
                {PageMediaSizeName.ISOC2, MediaSize.C2},
                {PageMediaSizeName.ISOC3, MediaSize.C3},
                {PageMediaSizeName.ISOC4, MediaSize.C4},
                {PageMediaSizeName.ISOC5, MediaSize.C5},
                {PageMediaSizeName.ISOC6, MediaSize.C6},
                {PageMediaSizeName.ISOC7, MediaSize.C7},
                {PageMediaSizeName.ISOC8, MediaSize.C8},
                {PageMediaSizeName.ISOC9, MediaSize.C9},
                {PageMediaSizeName.ISOC10, MediaSize.C10},
                {PageMediaSizeName.NorthAmericaLetter, MediaSize.Letter},
                {PageMediaSizeName.NorthAmericaLegal, MediaSize.Legal},
                {PageMediaSizeName.NorthAmericaTabloid, MediaSize.Tabloid},
                {PageMediaSizeName.NorthAmericaExecutive, MediaSize.Executive},
                {PageMediaSizeName.NorthAmericaStatement, MediaSize.Statement},
                {PageMediaSizeName.NorthAmerica4x6, MediaSize.Photo4in6},
                {PageMediaSizeName.NorthAmericaMonarchEnvelope, MediaSize.Envelope_Monarch},
                {PageMediaSizeName.JapanLPhoto, MediaSize.Photo_JapanL},
                {PageMediaSizeName.Japan2LPhoto, MediaSize.Photo_Japan_2L},
                {PageMediaSizeName.JapanHagakiPostcard, MediaSize.Postcard},
                {PageMediaSizeName.JapanChou3Envelope, MediaSize.Envelope_3},
                {PageMediaSizeName.JapanYou4Envelope, MediaSize.Envelope_4},
                {PageMediaSizeName.OtherMetricFolio, MediaSize.Folio},
                {PageMediaSizeName.BusinessCard, MediaSize.BusinessCard},
            };

            internal static Dictionary<PageMediaType, PrintMediaType> MediaTypeTable = new Dictionary<PageMediaType, PrintMediaType>()
            {
                {PageMediaType.Plain, PrintMediaType.PlainPaper},
                {PageMediaType.PhotographicGlossy, PrintMediaType.GlossyPaper},
                {PageMediaType.EnvelopePlain, PrintMediaType.Envelope},
            };

            /// <summary>
            /// Only the auto-select and manual bins have kit trays.
            /// </summary>
            internal static Dictionary<InputBin, PrintInputTray> InputTrayTable = new Dictionary<InputBin, PrintInputTray>()
            {
                {InputBin.AutoSelect, PrintInputTray.AutoTray},
                {InputBin.Manual, PrintInputTray.ManualTray}
            };

            /// <summary>
            /// The kit's Eco quality has no driver quality here.
            /// </summary>
            internal static Dictionary<OutputQuality, PrintPageOutputQuality> OutputQualityTable = new Dictionary<OutputQuality, PrintPageOutputQuality>()
            {
                {OutputQuality.Draft, PrintPageOutputQuality.Draft},
                {OutputQuality.Normal, PrintPageOutputQuality.Normal},
                {OutputQuality.High, PrintPageOutputQuality.High},
                {OutputQuality.Photographic, PrintPageOutputQuality.Photo}
            };

            /// <summary>
            /// Keys carry an Unknown qualitative resolution. The code in this file compares keys
            /// only by X and Y.
            /// </summary>
            internal static Dictionary<System.Printing.PageResolution, PrintPageOutputQuality> PageResolutionToOutputQualityTable = new Dictionary<System.Printing.PageResolution, PrintPageOutputQuality>()
            {
                {new System.Printing.PageResolution(300, 300, PageQualitativeResolution.Unknown), PrintPageOutputQuality.Draft},
                {new System.Printing.PageResolution(600, 600, PageQualitativeResolution.Unknown), PrintPageOutputQuality.Normal},
                {new System.Printing.PageResolution(1200, 1200, PageQualitativeResolution.Unknown), PrintPageOutputQuality.High}
            };

            internal static Dictionary<OutputColor, PrintColor> ColorTable = new Dictionary<OutputColor, PrintColor>()
            {
                {OutputColor.Monochrome, PrintColor.BlackAndWhite},
                {OutputColor.Grayscale, PrintColor.Grayscale},
                {OutputColor.Color, PrintColor.FullColor}
            };

            /// <summary>
            /// Used in both directions: driver to kit when building capabilities, and kit to driver
            /// in CreatePrintTicket.
            /// </summary>
            internal static Dictionary<Duplexing, Duplex> DuplexTable = new Dictionary<Duplexing, Duplex>()
            {
                {Duplexing.OneSided, Duplex.Simplex},
                {Duplexing.TwoSidedLongEdge, Duplex.FlipOnLongEdge},
                {Duplexing.TwoSidedShortEdge, Duplex.FlipOnShortEdge}
            };
        }

        #endregion Nested Classes
    }
}
