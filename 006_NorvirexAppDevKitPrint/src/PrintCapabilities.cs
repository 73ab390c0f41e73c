/*
 * Describes what a printer supports as a data contract: paper sizes and custom size range, trays,
 * bins, media types, colours, layouts, qualities, resolutions, scalings, encodings, feature flags
 * and media constraints. The constructor fills a fixed default set. RestoreCapabilities rebuilds
 * an instance from a SerializableObject whose Capabilities string holds a serialized
 * PrintCapabilities, and it keeps that wrapper in SerializedData so GetSerializableObject can hand
 * it back.
 */
using Norvirex.AppDevKit.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norvirex.AppDevKit.Print
{
    [DataContract]
    public class PrintCapabilities
    {
        [DataMember]
        public List<MediaSize> MediaSizes { get; set; }
        [DataMember]
        public RectSize MaxCustomMediaSize { get; set; }
        [DataMember]
        public RectSize MinCustomMediaSize { get; set; }
        [DataMember]
        public List<PrintInputTray> Trays { get; set; }
        [DataMember]
        public List<PrintOutputBin> OutputBins { get; set; }
        [DataMember]
        public List<PrintMediaType> MediaTypes { get; set; }
        [DataMember]
        public bool DuplexSupport { get; set; }
        [DataMember]
        public bool BorderlessSupport { get; set; }
        [DataMember]
        public List<FileType> PrintableFileTypes { get; set; }
        [DataMember]
        public int MaxCopyCount { get; set; }
        [DataMember]
        public bool SecurePrintSupport { get; set; }
        [DataMember]
        public bool EconoModeSupport { get; set; }
        [DataMember]
        public List<PrintColor> Colors { get; set; }
        [DataMember]
        public List<PrintLayout> Layouts { get; set; }
        [DataMember]
        public List<PrintLayoutDirection> LayoutDirections { get; set; }
        [DataMember]
        public List<PrintPageOutputQuality> PageOutputQualities { get; set; }
        /// <summary>
        /// Maps each media type to the output qualities offered for it; the constructor does not
        /// set it, so it starts as null.
        /// </summary>
        [DataMember]
        public Dictionary<PrintMediaType, List<PrintPageOutputQuality>> DeviceOutputQualities { get; set; }
        [DataMember]
        public List<Resolution> Resolutions { get; set; }
        [DataMember]
        public List<PrintScalingType> ScalingTypes { get; set; }
        [DataMember]
        public List<PrintEncoding> Encodings { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so it is left out of the serialized contract.
        /// RestoreCapabilities sets it, and the constructor leaves it null.
        /// </summary>
        internal PrintSerializableObject SerializedData { get; set; }
        [DataMember]
        public bool CopyPrintSupport { get; set; } 
        [DataMember]
        public bool LabelPrintSupport { get; set; }
        [DataMember]
        public PrintConstraint Constraint { get; set; }

        #region INSTANCE_MEMBERS
        public PrintCapabilities()
        {
            MediaSizes = new List<MediaSize> { MediaSize.Letter, MediaSize.A4 };
            // 8500 by 11000 milli-inches is 8.5 by 11 inches. The minimum below is the same value,
            // so by default the custom range admits only that one size.
            MaxCustomMediaSize = new RectSize() { Width = 8500, Height = 11000, Unit = MeasurementUnit.MilliInch };
            MinCustomMediaSize = new RectSize() { Width = 8500, Height = 11000, Unit = MeasurementUnit.MilliInch };
            MediaTypes = new List<PrintMediaType> { PrintMediaType.PlainPaper };
            Trays = new List<PrintInputTray> { PrintInputTray.DefaultTray };
            OutputBins = new List<PrintOutputBin>() { PrintOutputBin.AutoSelect };
            PrintableFileTypes = new List<FileType> { FileType.ImageRaw };
            DuplexSupport = false;
            BorderlessSupport = false;
            SecurePrintSupport = false;
            EconoModeSupport = false;
            MaxCopyCount = 99;
            Colors = new List<PrintColor>() { PrintColor.FullColor };
            Layouts = new List<PrintLayout>()
            {
                PrintLayout.Layout_1in1,
                PrintLayout.Layout_2in1,
                PrintLayout.Layout_4in1,
            };
            LayoutDirections = new List<PrintLayoutDirection>()
            {
                PrintLayoutDirection.RightThenBottom,
                PrintLayoutDirection.BottomThenRight,
            };
            PageOutputQualities = new List<PrintPageOutputQuality>()
            {
                PrintPageOutputQuality.Draft,
                PrintPageOutputQuality.Document,
                PrintPageOutputQuality.Photo
            };
            Resolutions = new List<Resolution>
            {
                new Resolution { XDpi=150, YDpi=150 },
                new Resolution { XDpi=300, YDpi=300 },
                new Resolution { XDpi=600, YDpi=600 },
            };
            ScalingTypes = new List<PrintScalingType>()
            {
                PrintScalingType.FitToImageableArea,
                PrintScalingType.NoScalingAtOrigin,
                PrintScalingType.UniformFitToImageableArea,
            };
            Encodings = new List<PrintEncoding>() { PrintEncoding.Auto };
            CopyPrintSupport = false;
            LabelPrintSupport = false;
            // By default no PrintConstraint object is attached, so readers of Constraint must
            // handle null.
            Constraint = null;
        }
        /// <summary>
        /// Returns SerializedData as it stands, which is null for an instance built by the
        /// constructor and not restored.
        /// </summary>
        public SerializableObject GetSerializableObject()
        {
            return this.SerializedData;
        }

        /// <summary>
        /// Restores in two stages. The SerializableObject is first read as a
        /// PrintSerializableObject, and then its Capabilities string is read as a
        /// PrintCapabilities. The outer wrapper is attached afterwards so its DevicePersistentInfo
        /// and ExtraData stay reachable.
        /// </summary>
        public static PrintCapabilities RestoreCapabilities(SerializableObject obj)
        {
            var serializedData = SerializableObject.DeserializeFrom<PrintSerializableObject>(obj);
            var capabilities = SerializableObject.DeserializeFrom<PrintCapabilities>(serializedData.Capabilities);
            capabilities.SerializedData = serializedData;
            return capabilities;
        }


        #endregion

    }

    /// <summary>
    /// Lists the allowed media sizes and types separately for each input tray, for each kind of
    /// duplex job, and for borderless printing.
    /// </summary>
    [DataContract]
    public class PrintConstraint
    {
        [DataMember]
        public Dictionary<PrintInputTray, MediaConstraint> TrayConstraint { get; set; }
        [DataMember]
        public Dictionary<DuplexConstraintType, MediaConstraint> DuplexConstraint { get; set; }
        [DataMember]
        public MediaConstraint BorderlessConstraint { get; set; }

        #region INSTANCE_MEMBERS
        /// <summary>
        /// Holds the pair of allowed-size and allowed-type lists used as the value in every
        /// constraint above.
        /// </summary>
        [DataContract]
        public class MediaConstraint
        {
            [DataMember]
            public List<MediaSize> SupportMediaSizes { get; set; }

            [DataMember]
            public List<PrintMediaType> SupportMediaTypes { get; set; }
        }

        /// <summary>
        /// Keys of DuplexConstraint, giving separate duplex limits for the three job kinds listed.
        /// </summary>
        public enum DuplexConstraintType
        {
            PCPrint,
            BorderlessPCPrint,
            CopyPrint,
        }

        #endregion
    }
}
