/*
 * Builds Print Schema XML documents, such as a print ticket or print capabilities, on top of LINQ
 * to XML. XmlQualifiedName carries a local name, namespace URI and prefix, and converts to an
 * XName in {uri}local form. XmlElement owns the XDocument when it is the root and otherwise wraps
 * a child XElement of that tree. XPSBaseElement declares the standard namespace prefixes on the
 * root, and its nested classes add the Feature, Option, ScoredProperty and Value elements in that
 * nesting order, naming each through a name attribute.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using System.Collections.Generic;
#pragma warning disable 3021

namespace Norvirex.AppDevKit.Print {
    /// <summary>
    /// An immutable name triple. URI and Prefix must be both set or both empty, and Equals and
    /// GetHashCode treat null and empty the same way.
    /// </summary>
    public class XmlQualifiedName {
        public string LocalPart { get; private set; }
        public string URI { get; private set; }
        public string Prefix { get; private set; }

        public XmlQualifiedName(string strLocalPart, string strURI, string strPrefix) {
            // An empty local part is rejected with ArgumentNullException as well as a null one.
            if (string.IsNullOrEmpty(strLocalPart)) {
                throw new ArgumentNullException();
            }
            // Throws ArithmeticException when exactly one of URI and prefix is given. ("name",
            // null, null) is accepted, while ("name", "u", null) is not.
            if ((string.IsNullOrEmpty(strURI) && !string.IsNullOrEmpty(strPrefix)) ||
                !string.IsNullOrEmpty(strURI) && string.IsNullOrEmpty(strPrefix)) {
                throw new ArithmeticException();
            }

            this.LocalPart = strLocalPart;
            this.URI = strURI;
            this.Prefix = strPrefix;
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;
            XmlQualifiedName q = obj as XmlQualifiedName;
            if (q == null) return false;
            // Comparisons are ordinal and case-sensitive, so "Feature" and "feature" differ.
            if (!this.LocalPart.Equals(q.LocalPart)) return false;

            // A null URI on one side and an empty URI on the other count as equal. Only a set
            // value against an unset one, or two different set values, makes the names unequal.
            if ((string.IsNullOrEmpty(this.URI) && !string.IsNullOrEmpty(q.URI)) ||
                !string.IsNullOrEmpty(this.URI) && string.IsNullOrEmpty(q.URI)) {
                return false;
            }
            if (!string.IsNullOrEmpty(this.URI)&& !this.URI.Equals(q.URI)) {
                return false;
            }

            if ((string.IsNullOrEmpty(this.Prefix) && !string.IsNullOrEmpty(q.Prefix)) ||
                !string.IsNullOrEmpty(this.Prefix) && string.IsNullOrEmpty(q.Prefix)) {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Prefix) && !this.Prefix.Equals(q.Prefix)) {
                return false;
            }

            return true;
        }

        public override int GetHashCode() {
            int hash1 = this.LocalPart.GetHashCode();
            // Null and empty both hash to 0, matching Equals, so names that compare equal get
            // equal hashes.
            int hash2 = !string.IsNullOrEmpty(this.URI) ? this.URI.GetHashCode() : 0;
            int hash3 = !string.IsNullOrEmpty(this.Prefix) ? this.Prefix.GetHashCode() : 0;
            return hash1 ^ hash2 ^ hash3;
        }

        /// <summary>
        /// The prefixed form used in attribute values, e.g. prefix "psf" and local part "Feature"
        /// give "psf:Feature". Without a prefix it is the bare local part.
        /// </summary>
        public string QName {
            get {
                if (string.IsNullOrEmpty(this.Prefix)) {
                    return this.LocalPart;
                }
                else {
                    string name = this.Prefix;
                    name += ":";
                    name += this.LocalPart;
                    return name;
                }
            }
        }
        /// <summary>
        /// Builds the {uri}local form that XName.Get parses, e.g. "{ns}Feature". A name with no URI
        /// stays un-namespaced.
        /// </summary>
        public string ExpandedName {
            get {
                if (string.IsNullOrEmpty(this.URI)) {
                    return this.LocalPart;
                }
                else {
                    string name = "{";
                    name += this.URI;
                    name += "}";
                    name += this.LocalPart;
                    return name;
                }
            }
        }

        /// <summary>
        /// Lets a qualified name be passed wherever an XName is expected, such as SetAttribute.
        /// </summary>
        public static implicit operator XName(XmlQualifiedName name) {
            return XName.Get(name.ExpandedName);
        }
    }

    /// <summary>
    /// This is a class for constructing XML structures. 
    /// Normally, the XmlElement class merely generates a single XML element.
    /// But, Calling the CreateChild method makes the XmlElement instance own a child XmlElement instance and then creates generated xml-element as the child tag.
    /// Also the xml document itself is owned by the root XmlElement which is the XmlElement instance created by the XmlElement constructor.
    /// </summary>
    public class XmlElement {
        /// <summary>
        /// Every instance has this element. Only the root also has the document below.
        /// </summary>
        protected XElement _xmlElement { get; private set; }
        protected XDocument _xmlDocument { get; private set; }

        //base constructor. Creating name tags for root node.
        //This constructor creates the xml-document itself accertiained.
        protected XmlElement(XmlQualifiedName tagname) {
            _xmlDocument = new XDocument();
            _xmlDocument.Declaration = new XDeclaration("1.0", "UTF-8", null);
            // The root's namespace is declared through an xmlns:prefix attribute, so the root tag
            // needs both URI and prefix.
            XNamespace ns = tagname.URI;
            XElement root = new XElement(
                ns + tagname.LocalPart,
                new XAttribute(XNamespace.Xmlns + tagname.Prefix, ns)
                );
            _xmlDocument.AddFirst(root);
            _xmlElement = root;
        }

        /// <summary>
        /// Wraps an element already in some tree. _xmlDocument stays null, so ToString and Save
        /// fall back to the element.
        /// </summary>
        protected XmlElement(XElement element) {
            _xmlElement = element;
        }

        /// <summary>
        /// Creates a detached element carrying only the namespace. On output, LINQ to XML picks the
        /// prefix from the xmlns declarations on its ancestors.
        /// </summary>
        protected static XElement CreateChildXElement(XmlQualifiedName qname) {
            XNamespace ns = qname.URI;
            XElement child = new XElement(ns + qname.LocalPart);
            return child;
        }

        /// <summary>
        /// Appends as the last child and returns a plain wrapper sharing that XElement, so later
        /// changes through it appear in the owning document.
        /// </summary>
        public XmlElement CreateChild(XmlQualifiedName qname) {
            XElement child = CreateChildXElement(qname);
            _xmlElement.Add(child);
            XmlElement xmlchild = new XmlElement(child);
            return xmlchild;
        }

        public void SetValue(string value) {
            // Replaces any existing content of the element with the text.
            _xmlElement.Value = value;
        }
        /// <summary>
        /// A null value removes the attribute, as SetAttributeValue does.
        /// </summary>
        public void SetAttribute(XName qname, string value) {
            _xmlElement.SetAttributeValue(qname, value);
        }
        /// <summary>
        /// Uses LocalPart as the prefix and URI as the namespace, writing xmlns:LocalPart="URI".
        /// The Prefix field of qname is not used here.
        /// </summary>
        public void SetNamespaceAttribute(XmlQualifiedName qname) {
            XNamespace ns = qname.URI;
            _xmlElement.SetAttributeValue(XNamespace.Xmlns + qname.LocalPart, ns);
        }

        //don't use this method except debugging.
        public override string ToString() {
            if (_xmlDocument != null) {
                return _xmlDocument.ToString();
            }
            else
                return _xmlElement.ToString();
        }
    }

    ///XPSDocument standard xml element class.
    public class XPSBaseElement : XmlElement {

        /// <summary>
        /// Element and attribute names used by the builders. All Print Schema tags share one
        /// namespace and the psf prefix.
        /// </summary>
        public class Tags {
            public Tags() { }
            public static XmlQualifiedName PrintCapabilities = new XmlQualifiedName(
                "PrintCapabilities",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName PrintTicket = new XmlQualifiedName(
                "PrintTicket",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName Feature = new XmlQualifiedName(
                "Feature",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName Option = new XmlQualifiedName(
                "Option",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName Value = new XmlQualifiedName(
                "Value",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName ScoredProperty = new XmlQualifiedName(
                "ScoredProperty",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName ParameterInit = new XmlQualifiedName(
                "ParameterInit",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework",
                "psf"
                );
            public static XmlQualifiedName XsdString = new XmlQualifiedName(
                "string",
                "http://www.w3.org/2001/XMLSchema",
                "xsd"
                );
            public static XmlQualifiedName XsdInteger = new XmlQualifiedName(
                "integer",
                "http://www.w3.org/2001/XMLSchema",
                "xsd"
                );
            public static XmlQualifiedName XsiType = new XmlQualifiedName(
                "type",
                "http://www.w3.org/2001/XMLSchema-instance",
                "xsi"
                );
            /// <summary>
            /// No namespace, so the name attribute is written unprefixed.
            /// </summary>
            public static XmlQualifiedName AttributeName = new XmlQualifiedName(
                "name",
                null,
                null
                );
        }

        /// <summary>
        /// Namespace declarations. Here LocalPart is the prefix to declare, and "xmlns" fills
        /// Prefix only to satisfy the constructor's both-or-neither rule.
        /// </summary>
        public class Namespaces {
            const string NAME_XML = "xmlns";
            public Namespaces() { }
            public static XmlQualifiedName PrintSchemaFramework = new XmlQualifiedName(
                "psf",
                Tags.PrintCapabilities.URI,
                NAME_XML
                );
            public static XmlQualifiedName PrintSchemaKeywords = new XmlQualifiedName(
                "psk",
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords",
                NAME_XML
                );
            public static XmlQualifiedName XMLSchemaInstance = new XmlQualifiedName(
                "xsi",
                Tags.XsiType.URI,
                NAME_XML
                );
            public static XmlQualifiedName XMLSchema = new XmlQualifiedName(
                "xsd",
                Tags.XsdString.URI,
                NAME_XML
                );
            public static XmlQualifiedName BrPrivate = new XmlQualifiedName(
                "ns0001",
                "http://schemas.rendatix.info/mfc/printing/2006/11/printschemakeywords",
                NAME_XML
                );
        }

        /// <summary>
        /// Declarations already written on this root, compared with XmlQualifiedName.Equals.
        /// </summary>
        List<XmlQualifiedName> _namespaces;

        protected XPSBaseElement(XmlQualifiedName qname)
            : base(qname) {
            this._namespaces = new List<XmlQualifiedName>();

            // The root tag already declared the psf prefix. SetAttributeValue replaces that same
            // xmlns:psf attribute, so no duplicate declaration appears.
            SetNamespace(Namespaces.PrintSchemaFramework);
            SetNamespace(Namespaces.PrintSchemaKeywords);
            SetNamespace(Namespaces.XMLSchemaInstance);
            SetNamespace(Namespaces.XMLSchema);
            SetNamespace(Namespaces.BrPrivate);

            // Added last, after the five namespace declarations, so it follows them in attribute
            // order.
            SetAttribute("version", "1");
        }

        public void SetNamespace(XmlQualifiedName qname) {
            // A declaration that is already present is skipped, so repeated calls write it only
            // once.
            if (this._namespaces.Contains(qname)) {
                //You have already set.
            }
            else {
                _namespaces.Add(qname);
                SetNamespaceAttribute(qname);
            }
        }

        /// <summary>
        /// The element is always psf:Feature. qname becomes its name attribute in prefixed form,
        /// e.g. a psk name gives name="psk:LocalPart".
        /// </summary>
        public XPSFeature CreateFeature(XmlQualifiedName qname) {
            XElement fe = XmlElement.CreateChildXElement(Tags.Feature);
            _xmlElement.Add(fe);
            XPSFeature feature = new XPSFeature(fe, qname);
            return feature;
        }

        /// <summary>
        /// A root writes the XML declaration with the document. A wrapped child saves only its
        /// subtree.
        /// </summary>
        public void Save(Stream stream) {
            if (_xmlDocument != null) {
                _xmlDocument.Save(stream);
            }
            else {
                _xmlElement.Save(stream);
            }
        }

        /// <summary>
        /// Feature element. Its options are added through CreateOption.
        /// </summary>
        public class XPSFeature : XmlElement {
            internal XPSFeature(XElement elm, XmlQualifiedName qname):base(elm){
                this.SetAttribute(Tags.AttributeName, qname.QName);
            }

            /// <summary>
            /// Adds a psf:Option child named by qname in the same way as CreateFeature.
            /// </summary>
            public XPSOption CreateOption(XmlQualifiedName qname) {
                XElement opt = XmlElement.CreateChildXElement(Tags.Option);
                _xmlElement.Add(opt);
                XPSOption option = new XPSOption(opt,qname);
                return option;
            }
        }

        public class XPSOption : XmlElement {
            internal XPSOption(XElement elm, XmlQualifiedName qname):base(elm){
                this.SetAttribute(Tags.AttributeName, qname.QName);
            }

            /// <summary>
            /// Adds a psf:ScoredProperty child under this option, named by qname.
            /// </summary>
            public ScoredProperty CreateScoredProperty(XmlQualifiedName qname) {
                XElement prop = XmlElement.CreateChildXElement(Tags.ScoredProperty);
                _xmlElement.Add(prop);
                ScoredProperty property = new ScoredProperty(prop, qname);
                return property;
            }
        }

        public class ScoredProperty : XmlElement {
            internal ScoredProperty(XElement elm, XmlQualifiedName qname)
                : base(elm) {
                this.SetAttribute(Tags.AttributeName, qname.QName);
            }

            /// <summary>
            /// Writes a psf:Value child with xsi:type="xsd:string". That attribute value relies on
            /// the xsd prefix declared on the root.
            /// </summary>
            internal void AddStringValue(string value) {
                XmlElement e = this.CreateChild(Tags.Value);
                e.SetAttribute(Tags.XsiType, Tags.XsdString.QName);
                e.SetValue(value);
            }

            /// <summary>
            /// Same as the string case but typed xsd:integer, with the number written by
            /// int.ToString, e.g. 2 becomes "2".
            /// </summary>
            internal void AddIntegerValue(int value) {
                XmlElement e = this.CreateChild(Tags.Value);
                e.SetAttribute(Tags.XsiType, Tags.XsdInteger.QName);
                e.SetValue(value.ToString());
            }
        }
    }
}
