/*
 * Turns a print-capabilities XML string into three lists of driver options: media sizes, media
 * types and duplex modes. Parse checks that the root element is PrintCapabilities and walks its
 * direct Feature children. It picks a feature's handler from a substring of the feature's name
 * attribute and hands each Option child to the matching private factory. Each factory splits the
 * option's prefixed name, resolves the prefix to a namespace, reads selected ScoredProperty values
 * and maps the bare name through the tables on DriverPrintParametersConverter. Parse drops an
 * option when its factory returns null, and drops media sizes marked as virtual. The constructor
 * is private, so instances come only from Parse.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Norvirex.AppDevKit.Common;
using System.Collections.Generic;
using System.Printing;
namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Driver capabilities are represented as a collection of parameter property lists.
    /// These lists are responsible for providing a collection of all of the possible values for
    /// a property entry into the print ticket.
    /// </summary>
    [DataContract]
    internal class CustomXPSPrintCapabilities
    {
        #region Properties
        //Index of supported options
        [DataMember]
        internal List<CustomXPSMediaSize> MediaSizes { get; set; }
        [DataMember]
        internal List<CustomXPSMediaType> MediaTypes { get; set; }
        [DataMember]
        internal List<CustomXPSDuplex> Duplex { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiate new lists to categorize the given driver capabilities.
        /// </summary>
        private CustomXPSPrintCapabilities()
        {
            // The lists start empty so that Parse can add to them directly, and callers get empty
            // lists rather than null when a feature is missing from the XML.
            MediaSizes = new List<CustomXPSMediaSize>();
            MediaTypes = new List<CustomXPSMediaType>();
            Duplex = new List<CustomXPSDuplex>();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Iterates through XML and adds data to the different lists
        /// </summary>
        /// <param name="xmlCapabilities">
        /// xml file in string format with PrintCap as the root node
        /// </param>
        /// <returns>
        /// PrintCapabilities that compile the XML data in a readable format
        /// </returns>
        /// <see cref="XPSBaseElement"/>
        internal static CustomXPSPrintCapabilities Parse(string xmlCapabilities)
        {
            CustomXPSPrintCapabilities result = new CustomXPSPrintCapabilities();

            // XDocument.Parse throws on a null or malformed string, and nothing here catches that,
            // so the exception reaches the caller.
            XDocument doc = XDocument.Parse(xmlCapabilities);

            XName printCapabilities = XName.Get(XPSBaseElement.Tags.PrintCapabilities.ExpandedName);
            // XDocument.Element looks only at the document's root, so the root itself must carry
            // the PrintCapabilities name. A PrintCapabilities element nested deeper is not found.
            XElement printCapElement = doc.Element(printCapabilities);

            // When the root does not match, the result still comes back, with all three lists
            // empty, instead of an error.
            if (printCapElement != null)
            {
                XName feature = XName.Get(XPSBaseElement.Tags.Feature.ExpandedName);

                // Only direct Feature children of the root are visited, and each one is matched to
                // at most one of the three branches below.
                foreach (XElement featureElement in printCapElement.Elements(feature))
                {
                    //check the property name of the feature element
                    XAttribute propertyName = featureElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
                    // A feature without a name attribute cannot be classified, so it is skipped.
                    if (propertyName == null)
                    {
                        continue;
                    }

                    // The match is a substring test on the full attribute value, prefix included,
                    // so "psk:PageMediaSize" falls into this branch. The branches are tested in
                    // order and only the first match is used.
                    if (propertyName.Value.Contains("PageMediaSize"))
                    {
                        XName option = XName.Get(XPSBaseElement.Tags.Option.ExpandedName);
                        foreach (XElement optionElement in featureElement.Elements(option))
                        {
                            CustomXPSMediaSize mediaSizeProperty = CreateXPSMediaSize(optionElement);
                            // Virtual sizes are left out of MediaSizes even though they parsed.
                            // Sizes whose names did not map are still added, carrying
                            // MediaSize.NotSpecified.
                            if (mediaSizeProperty != null && !mediaSizeProperty.VirtualMediaSize)
                            {
                                result.MediaSizes.Add(mediaSizeProperty);
                            }
                        }
                    }
                    else if (propertyName.Value.Contains("PageMediaType"))
                    {
                        XName option = XName.Get(XPSBaseElement.Tags.Option.ExpandedName);
                        foreach (XElement optionElement in featureElement.Elements(option))
                        {
                            CustomXPSMediaType mediaTypeProperty = CreateXPSMediaType(optionElement);
                            // A null here means either the option had no name or its name did not
                            // map to a known media type, so unrecognized media types never reach
                            // the list.
                            if (mediaTypeProperty != null)
                            {
                                result.MediaTypes.Add(mediaTypeProperty);
                            }
                        }
                    }

                    else if (propertyName.Value.Contains("JobDuplexAllDocumentsContiguously"))
                    {
                        XName option = XName.Get(XPSBaseElement.Tags.Option.ExpandedName);
                        foreach (XElement optionElement in featureElement.Elements(option))
                        {
                            // The duplex factory returns null only when the name attribute is
                            // missing, so options with unmapped names are still added with the
                            // default Simplex type.
                            CustomXPSDuplex duplexProperty = CreateXPSDuplex(optionElement);
                            if (duplexProperty != null)
                            {
                                result.Duplex.Add(duplexProperty);
                            }
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Take the given XElement (if of the right format) and create the corresponding MediaSize property for use
        /// with the Windows print ticketing system.
        /// </summary>
        /// <param name="mediaSizeElement">
        /// XElement representing a DisplayPDL MediaSize option  
        /// </param>
        /// <returns>
        /// CustomXPSMediaSize if able to parse the given XElement, otherwise null
        /// </returns>
        private static CustomXPSMediaSize CreateXPSMediaSize(XElement mediaSizeElement)
        {
            XAttribute shortKeyAttribute = mediaSizeElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
            // An option without a name attribute yields null, and Parse then drops it.
            if (shortKeyAttribute == null) return null;

            string prefix = "";
            string optionName = shortKeyAttribute.Value;
            // The name is split at the first colon. For example, "psk:ISOA4" becomes prefix "psk"
            // and option name "ISOA4". A name with no colon keeps the empty prefix and the whole
            // string as the option name.
            int globCharIndex = optionName.IndexOf(":");
            if (globCharIndex >= 0)
            {
                prefix = optionName.Substring(0, globCharIndex);
                optionName = optionName.Substring(globCharIndex + 1);
            }

            // The constructor supplies the A4 defaults: MicronWidth 210000, MicronHeight 297000,
            // PSF keywords namespace, and not borderless or virtual. Any value the loop below
            // cannot read keeps its default.
            CustomXPSMediaSize mediaSizeProperty = new CustomXPSMediaSize();

            // XPSOptionName is stored before the "borderless" suffix is trimmed below. The print
            // ticket later built from this object therefore carries the full option name.
            mediaSizeProperty.XPSOptionName = optionName;
            XNamespace ns = mediaSizeElement.GetNamespaceOfPrefix(prefix);
            // The prefix is resolved against the namespaces in scope on the option element. If it
            // does not resolve, the namespace stays at PSF keywords. That namespace decides
            // PrivateProperty, which CustomXPSPrintTicket uses to choose the keyword namespace
            // when it writes the option.
            if (ns != null)
            {
                mediaSizeProperty.XPSOptionNamespace = ns.NamespaceName;
            }

            XName scoredProperty = XName.Get(XPSBaseElement.Tags.ScoredProperty.ExpandedName);
            // Scored properties are matched by substring of their name attribute. The width and
            // height branches need an xsi:type containing "integer" and text that int.TryParse
            // accepts. For example, a Value of "215900" typed "xsd:integer" sets MicronWidth to
            // 215900, while a decimal like "215.9" leaves the default in place.
            foreach (XElement scoredPropertyElement in mediaSizeElement.Elements(scoredProperty))
            {
                //Find current unit scored property
                XAttribute keyName = scoredPropertyElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
                if (keyName == null)
                {
                    continue;
                }
                else if (keyName.Value.Contains("MediaSizeWidth"))
                {
                    XName value = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(value);
                    if (valueElement != null)
                    {
                        XName objectType = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(objectType);
                        if (valueType != null && valueType.Value.Contains("integer"))
                        {
                            int propertyValue;
                            if (int.TryParse(valueElement.Value, out propertyValue))
                            {
                                mediaSizeProperty.MicronWidth = propertyValue;
                            }
                        }
                    }
                }
                else if (keyName.Value.Contains("MediaSizeHeight"))
                {
                    XName value = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(value);
                    if (valueElement != null)
                    {
                        XName objectType = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(objectType);
                        if (valueType != null && valueType.Value.Contains("integer"))
                        {
                            int propertyValue;
                            if (int.TryParse(valueElement.Value, out propertyValue))
                            {
                                mediaSizeProperty.MicronHeight = propertyValue;
                            }
                        }
                    }
                }
                else if (keyName.Value.Contains("VirtualMediaSize"))
                {
                    XName value = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(value);
                    if (valueElement != null)
                    {
                        XName objectType = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(objectType);
                        // The virtual flag is expected as a string value, and Boolean.TryParse
                        // accepts only "true" or "false" in any letter case. Any other text, "1"
                        // included, leaves VirtualMediaSize false.
                        if (valueType != null && valueType.Value.Contains("string"))
                        {
                            bool propertyValue;
                            if (Boolean.TryParse(valueElement.Value, out propertyValue))
                            {
                                mediaSizeProperty.VirtualMediaSize = propertyValue;
                            }
                        }
                    }
                }
            }

            string propStr = optionName.ToLower();
            // Borderless is detected case-insensitively. For example, "ISOA4Borderless" lowers to
            // "isoa4borderless", the index is 5, and the option name is cut to "ISOA4" so that the
            // lookup below finds the plain size.
            mediaSizeProperty.Borderless = propStr.Contains("borderless");
            //If borderless option parse to remove borderless from string and check again
            if (mediaSizeProperty.Borderless)
            {
                int index = propStr.IndexOf("borderless");
                optionName = optionName.Substring(0, index);
            }

            // Option names that are not members of PageMediaSizeName can still map through this
            // small local table.
            Dictionary<string, MediaSize> extraMediaSizes = new Dictionary<string, MediaSize>()
            {
                {"MexicanLegal", MediaSize.MexicanLegal },
                {"IndiaLegal", MediaSize.IndiaLegal }
            };
            PageMediaSizeName mediaSizeName;
            // A size maps through the shared table only when the name parses as a
            // PageMediaSizeName, with matching case, and the table also holds that value.
            if (Enum.TryParse<PageMediaSizeName>(optionName, out mediaSizeName) && DriverPrintParametersConverter.PredefinedParametersDictionary.MediaSizeTable.ContainsKey(mediaSizeName))
            {
                mediaSizeProperty.MediaSizeType = DriverPrintParametersConverter.PredefinedParametersDictionary.MediaSizeTable[mediaSizeName];
            }
            else if (!string.IsNullOrEmpty(optionName) && extraMediaSizes.ContainsKey(optionName))
            {
                mediaSizeProperty.MediaSizeType = extraMediaSizes[optionName];
            }
            else
            {
                // set default settings as marker of failure.
                mediaSizeProperty.MediaSizeType = MediaSize.NotSpecified;
            }
            return mediaSizeProperty;
        }

        /// <summary>
        /// Take the given XElement (if of the right format) and create the corresponding MediaType property for use
        /// with the Windows print ticketing system.
        /// </summary>
        /// <param name="mediaTypeElement">
        /// XElement representing a DisplayPDL MediaType option  
        /// </param>
        /// <returns>
        /// CustomXPSMediaType if able to parse the given XElement, otherwise null
        /// </returns>
        private static CustomXPSMediaType CreateXPSMediaType(XElement mediaTypeElement)
        {
            XAttribute shortKeyAttribute = mediaTypeElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
            // As with media sizes, an option without a name attribute yields null and is dropped.
            if (shortKeyAttribute == null) return null;

            string prefix = "";
            string optionName = shortKeyAttribute.Value;
            int globCharIndex = optionName.IndexOf(":");
            if (globCharIndex >= 0)
            {
                prefix = optionName.Substring(0, globCharIndex);
                optionName = optionName.Substring(globCharIndex + 1);
            }

            // The defaults are plain paper, Material "Paper" and Recycled "None". They stay in
            // place when the scored properties below are missing or not typed as strings.
            CustomXPSMediaType mediaTypeProperty = new CustomXPSMediaType();

            mediaTypeProperty.XPSOptionName = optionName;
            // An unresolved prefix leaves the namespace at PSF keywords, which makes
            // PrivateProperty false for this option.
            XNamespace ns = mediaTypeElement.GetNamespaceOfPrefix(prefix);
            if (ns != null)
            {
                mediaTypeProperty.XPSOptionNamespace = ns.NamespaceName;
            }

            XName scoredProperty = XName.Get(XPSBaseElement.Tags.ScoredProperty.ExpandedName);
            // Material and Recycled are copied as raw text, with no check against any list of
            // values, whenever their Value element has an xsi:type containing "string".
            foreach (XElement scoredPropertyElement in mediaTypeElement.Elements(scoredProperty))
            {
                XAttribute keyName = scoredPropertyElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
                if (keyName == null)
                {
                    continue;
                }
                else if (keyName.Value.Contains("Material"))
                {
                    XName valueElementName = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(valueElementName);
                    if (valueElement != null)
                    {
                        XName attributeName = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(attributeName);
                        if (valueType != null && valueType.Value.Contains("string"))
                        {
                            mediaTypeProperty.Material = valueElement.Value;
                        }
                    }
                }
                else if (keyName.Value.Contains("Recycled"))
                {
                    XName valueElementName = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(valueElementName);
                    if (valueElement != null)
                    {
                        XName attributeName = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(attributeName);
                        if (valueType != null && valueType.Value.Contains("string"))
                        {
                            mediaTypeProperty.Recycled = valueElement.Value;
                        }

                    }
                }
            }

            //make sure this element parsed correctly
            PageMediaType mediaType;
            // The mapping is tried in order. First comes an exact enum parse that must also be
            // present in MediaTypeTable. Then come substring tests for "Inkjet" and "BP71" on the
            // prefix-stripped name. The first one that matches wins.
            if (Enum.TryParse<PageMediaType>(optionName, out mediaType) && DriverPrintParametersConverter.PredefinedParametersDictionary.MediaTypeTable.ContainsKey(mediaType))
            {
                mediaTypeProperty.MediaType = DriverPrintParametersConverter.PredefinedParametersDictionary.MediaTypeTable[mediaType];
            }
            else if (optionName.Contains("Inkjet"))
            {
                mediaTypeProperty.MediaType = PrintMediaType.InkjetPaper;
            }
            else if (optionName.Contains("BP71"))
            {
                mediaTypeProperty.MediaType = PrintMediaType.BrPhotoPaper;
            }
            else
            {
                // Any other name rejects the whole option, including Material and Recycled values
                // already read, so Parse does not list it.
                return null;
            }

            return mediaTypeProperty;
        }

        /// <summary>
        /// Take the given XElement (if of the right format) and create the corresponding Duplex property for use
        /// with the Windows print ticketing system.
        /// </summary>
        /// <param name="duplexElement">
        /// XElement representing a DisplayPDL JobDuplexAllDocumentsContiguously option  
        /// </param>
        /// <returns>
        /// CustomXPSDuplex if able to parse the given XElement, otherwise null
        /// </returns>
        private static CustomXPSDuplex CreateXPSDuplex(XElement duplexElement)
        {
            XAttribute shortKeyAttribute = duplexElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
            // A duplex option without a name attribute yields null and is dropped.
            if (shortKeyAttribute == null) return null;

            string prefix = "";
            string optionName = shortKeyAttribute.Value;
            int globCharIndex = optionName.IndexOf(":");
            if (globCharIndex >= 0)
            {
                prefix = optionName.Substring(0, globCharIndex);
                optionName = optionName.Substring(globCharIndex + 1);
            }

            // The duplex defaults from the constructor are Simplex and not manual.
            CustomXPSDuplex duplexProperty = new CustomXPSDuplex();

            duplexProperty.XPSOptionName = optionName;
            // An unresolved prefix keeps the default namespace that the CustomXPSDuplex
            // constructor leaves in place.
            XNamespace ns = duplexElement.GetNamespaceOfPrefix(prefix);
            if (ns != null)
            {
                duplexProperty.XPSOptionNamespace = ns.NamespaceName;
            }

            XName scoredProperty = XName.Get(XPSBaseElement.Tags.ScoredProperty.ExpandedName);
            foreach (XElement scoredPropertyElement in duplexElement.Elements(scoredProperty))
            {
                XAttribute keyName = scoredPropertyElement.Attribute(XPSBaseElement.Tags.AttributeName.QName);
                if (keyName == null)
                {
                    continue;
                }
                else if (keyName.Value.Contains(CustomXPSDuplex.Tags.DuplexMode))
                {
                    XName valueElementName = XName.Get(XPSBaseElement.Tags.Value.ExpandedName);
                    XElement valueElement = scoredPropertyElement.Element(valueElementName);
                    if (valueElement != null)
                    {
                        XName attributeName = XName.Get(XPSBaseElement.Tags.XsiType.ExpandedName);
                        XAttribute valueType = valueElement.Attribute(attributeName);
                        if (valueType != null && valueType.Value.Contains("string"))
                        {
                            // The comparison is exact and case-sensitive against "Manual".
                            // "Automatic", "manual" or any other string sets Manual to false.
                            if (string.Equals(valueElement.Value, CustomXPSDuplex.Tags.Manual))
                            {
                                duplexProperty.Manual = true;
                            }
                            else
                            {
                                duplexProperty.Manual = false;
                            }
                        }
                    }
                }
            }

            //make sure this element parsed correctly
            Duplexing duplexing;
            // If the name does not parse as a Duplexing value or is not in DuplexTable, DuplexType
            // stays Simplex and the option is still returned.
            if (Enum.TryParse<Duplexing>(optionName, out duplexing) && DriverPrintParametersConverter.PredefinedParametersDictionary.DuplexTable.ContainsKey(duplexing))
            {
                duplexProperty.DuplexType = DriverPrintParametersConverter.PredefinedParametersDictionary.DuplexTable[duplexing];
            }
            return duplexProperty;
        }
        #endregion
    }
}
