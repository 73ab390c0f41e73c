using System.Runtime.Serialization;
using System.Printing;
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// This class is a wrapper for the non XPSDrv centric media size that is used to communicate with the driver about the properties of a media size option.
    /// </summary>
    [DataContract]
    internal class CustomXPSMediaSize : CustomXPSProperty
    {
        /// <summary>
        /// Local Tags for encoding the MediaType print ticket.
        /// </summary>
        public class Tags
        {
            public const string PageMediaSize = "PageMediaSize";
            public const string MediaSizeWidth = "MediaSizeWidth";
            public const string MediaSizeHeight = "MediaSizeHeight";
            public const string VirtualMediaSize = "VirtualMediaSize";
        }

        #region Properties
        [DataMember]
        public MediaSize MediaSizeType { get; set; }

        [DataMember]
        public int MicronWidth { get; set; }

        [DataMember]
        public int MicronHeight { get; set; }

        [DataMember]
        public bool Borderless { get; set; }

        [DataMember]
        public bool VirtualMediaSize { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a standard default service MediaSize for usage on the driver when a MediaSize operation is undefined.
        /// </summary>
        // Using the A4 MediaSize option.
        internal CustomXPSMediaSize()
        {
            // The A4 defaults stand until the parser overwrites them, so an option with no width
            // or height entries keeps 210000 by 297000.
            MediaSizeType = MediaSize.A4;

            // Sizes are in microns: 210000 is 210 mm, the A4 width.
            MicronWidth = 210000;
            MicronHeight = 297000;

            // Option name and namespace must match so the ticket writes a keyword the driver
            // knows; parsing replaces both when the option has a prefix.
            XPSOptionName = PageMediaSizeName.ISOA4.ToString();
            XPSOptionNamespace = PrintSchema.Namespaces.PSFKeywords;
            Borderless = false;
            VirtualMediaSize = false;
        }
        #endregion
    }
}
