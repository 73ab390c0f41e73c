/*
 * Builds a System.Printing.PrintTicket that carries custom media size and media type options.
 * CreateTicket adds one PageMediaSize feature and one PageMediaType feature, each only when its
 * property is set. Each feature gets a single option named from the property's XPSOptionName, plus
 * scored properties holding the property's values. The element tree is then saved to a memory
 * stream and loaded back as a PrintTicket, and null is returned when neither property is set.
 */
using System.IO;
using System.Printing;
using System.Xml;
namespace Norvirex.AppDevKit.Print
{
    internal class CustomXPSPrintTicket : XPSBaseElement
    {
        #region Nested classes

        public class LocalTags
        {
            /// <summary>
            /// These standard feature and scored-property names always use the PSF keywords
            /// namespace with the "psk" prefix, whatever namespace the option itself uses.
            /// </summary>
            public static XmlQualifiedName PageMediaSize        = new XmlQualifiedName("PageMediaSize", PrintSchema.Namespaces.PSFKeywords, "psk");
            public static XmlQualifiedName MediaSizeWidth       = new XmlQualifiedName("MediaSizeWidth", PrintSchema.Namespaces.PSFKeywords, "psk");
            public static XmlQualifiedName MediaSizeHeight      = new XmlQualifiedName("MediaSizeHeight", PrintSchema.Namespaces.PSFKeywords, "psk");
            public static XmlQualifiedName PageMediaType        = new XmlQualifiedName("PageMediaType", PrintSchema.Namespaces.PSFKeywords, "psk");
            public static XmlQualifiedName Material             = new XmlQualifiedName("Material", PrintSchema.Namespaces.PSFKeywords, "psk");
            public static XmlQualifiedName Recycled             = new XmlQualifiedName("Recycled", PrintSchema.Namespaces.PSFKeywords, "psk");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The option's name goes into the BRFKeywords namespace with prefix "ns0001" when
        /// privateKeyword is true, and into the PSF keywords namespace with "psk" otherwise.
        /// Callers pass PrivateProperty, which is true only when the option's namespace equals
        /// BRFKeywords.
        /// </summary>
        private static XmlQualifiedName CreatePropertyName(string localName, bool privateKeyword)
        {
            if (privateKeyword)
                return new XmlQualifiedName(localName, PrintSchema.Namespaces.BRFKeywords, "ns0001");
            else
                return new XmlQualifiedName(localName, PrintSchema.Namespaces.PSFKeywords, "psk");
        }
        #endregion

        #region Properties

        internal CustomXPSMediaSize MediaSize { get; set; }
        internal CustomXPSMediaType MediaType { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// The base element is built with the PrintTicket tag, so Save writes a PrintTicket root
        /// holding the features added by CreateTicket.
        /// </summary>
        internal CustomXPSPrintTicket()
            :base(XPSBaseElement.Tags.PrintTicket)
        { }

        #endregion

        internal System.Printing.PrintTicket CreateTicket()
        {
            //Obtain PrintSchema Framework Print Ticket,
            //  to generate additional custom print properties
            bool setProperties = false;

            if (MediaSize != null)
            {
                XPSBaseElement.XPSFeature mediaSizeFeature = CreateFeature(LocalTags.PageMediaSize);
                // The width and height are written as integer scored properties, in the same
                // micron units that were parsed from the capabilities.
                XPSBaseElement.XPSOption mediaSizeOption = mediaSizeFeature.CreateOption(CreatePropertyName(MediaSize.XPSOptionName, MediaSize.PrivateProperty));

                XPSBaseElement.ScoredProperty scoreWidth = mediaSizeOption.CreateScoredProperty(LocalTags.MediaSizeWidth);
                scoreWidth.AddIntegerValue(MediaSize.MicronWidth);
                XPSBaseElement.ScoredProperty scoreHeight = mediaSizeOption.CreateScoredProperty(LocalTags.MediaSizeHeight);
                scoreHeight.AddIntegerValue(MediaSize.MicronHeight);

                setProperties = true;
            }

            if (MediaType != null)
            {
                XPSBaseElement.XPSFeature mediaTypeFeature = CreateFeature(LocalTags.PageMediaType);
                XPSBaseElement.XPSOption mediaTypeOption = mediaTypeFeature.CreateOption(CreatePropertyName(MediaType.XPSOptionName, MediaType.PrivateProperty));

                XPSBaseElement.ScoredProperty scoreMaterial = mediaTypeOption.CreateScoredProperty(LocalTags.Material);
                scoreMaterial.AddStringValue(MediaType.Material);
                XPSBaseElement.ScoredProperty scoreRecycled = mediaTypeOption.CreateScoredProperty(LocalTags.Recycled);
                scoreRecycled.AddStringValue(MediaType.Recycled);

                setProperties = true;
           }

            // When neither property is set, no features were added and null is returned instead of
            // an empty ticket.
            if (setProperties)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Save(ms);
                    // Save leaves the stream position at the end. Rewinding lets the PrintTicket
                    // constructor read the XML from its first byte.
                    ms.Seek(0, SeekOrigin.Begin);
                    return new System.Printing.PrintTicket(ms);
                }
            }
            else
                return null;
        }
    }
}
