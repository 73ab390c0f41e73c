using System.Runtime.Serialization;
using System.Printing;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// This class is a wrapper for the non XPSDrv centric media type that is used to communicate with the driver about the properties of a media type option.
    /// </summary>
    [DataContract]
    internal class CustomXPSMediaType : CustomXPSProperty
    {
        /// <summary>
        /// Local Tags for encoding the MediaType print ticket.
        /// </summary>
        public class Tags
        {
            public const string PageMediaType = "PageMediaType";
            public const string Material = "Material";
            public const string Recycled = "Recycled";
        }

        #region Properties
        //The print driver uses these codes to communicate and set properties of MediaTypes
        //that are not defined in the XPSDrv spec. 

        [DataMember]
        public PrintMediaType MediaType { get; set; }

        [DataMember]
        public string Material { get; set; }
        [DataMember]
        public string Recycled { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a standard default service MediaType for usage on the driver when a MediaType operation is undefined.
        /// </summary>
        //  Using the PlainPaper MediaType.
        internal CustomXPSMediaType()
        {
            // The parser keeps these defaults when the option has no Material or Recycled entries,
            // so tickets always carry both values.
            MediaType = PrintMediaType.PlainPaper;

            XPSOptionName = PageMediaType.Plain.ToString();
            XPSOptionNamespace = PrintSchema.Namespaces.PSFKeywords;
            // Stays "Paper" unless a string-typed Material value is found.
            Material = "Paper";
            Recycled = "None";
        }
        #endregion
    }
}
