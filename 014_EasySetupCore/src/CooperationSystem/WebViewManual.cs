/*
 * Holds the guidance page URL from the URL element, or null when that element is absent.
 */
using System.Xml.Serialization;

namespace EasySetup.Core.CooperationSystem
{
    public class WebViewManual
    {
        [XmlElement("URL")]
        public string URL { get; set; }
    }
}
