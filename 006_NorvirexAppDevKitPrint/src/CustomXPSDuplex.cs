using System.Runtime.Serialization;
using Norvirex.AppDevKit.Common;
namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// This class is the wrapper class used to appropriately represent the driver custom duplex features since they are not available
    /// through the WPF PrintTicket model.
    /// </summary>
    [DataContract]
    internal class CustomXPSDuplex : CustomXPSProperty
    {
        /// <summary>
        /// Local Tags for encoding the duplexing print ticket.
        /// </summary>
        public class Tags
        {
            /// <summary>
            /// These strings are matched with Contains against driver attribute values, so they
            /// must stay substrings of the driver's keyword names.
            /// </summary>
            public const string JobDuplexAllDocumentsContiguously = "JobDuplexAllDocumentsContiguously";
            public const string DuplexMode = "DuplexMode";
            public const string Automatic = "Automatic";
            public const string Manual = "Manual";
        }

        #region Properties
        [DataMember]
        public Duplex DuplexType { get; set; }
        [DataMember]
        public bool Manual { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a standard CustomXPSDuplex driver option element to be added to a driver's print capability.
        /// </summary>
        internal CustomXPSDuplex()
        {
            // A new instance means one-sided printing until parsing finds a matching duplex
            // keyword.
            DuplexType = Duplex.Simplex;
            // Only a DuplexMode value exactly equal to "Manual" turns this on, so the default
            // stays automatic.
            Manual = false;
        }
        #endregion
    }
}
