using System.Runtime.Serialization;
using System.Xml.Serialization;
using Norvirex.AppDevKit.Common;
using System;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// The parent class for the custom XPS properties that are used to transmit parameters to the driver that are
    /// either defined by the driver maker to be private or are custom non-standard properties.
    /// </summary>
    [DataContract]
    internal class CustomXPSProperty
    {
        #region Properties
        [DataMember]
        public string XPSOptionName { get; set; }
        [DataMember]
        public string XPSOptionNamespace { get; set; }
        public bool PrivateProperty
        {
            get
            {
                // The comparison is ordinal and case-sensitive; a null namespace gives false.
                return PrintSchema.Namespaces.BRFKeywords.Equals(this.XPSOptionNamespace);
            }
        }
        #endregion
    }
}
