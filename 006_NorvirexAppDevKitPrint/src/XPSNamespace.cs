using System.IO.Packaging;
using System.Security;




using System.Windows;
using System.Windows.Xps.Packaging;
using System.Printing;

using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;


using System.Windows.Threading;

using Norvirex.AppDevKit.Common;





namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// These are the namespace prefix and URI pairs used when reading or writing print-ticket XML.
    /// Each prefix must stay paired with its own URI. XML matches elements by URI, not prefix, so
    /// changing a URI breaks matching against existing tickets. The class is internal and static,
    /// and the members are const, so values are compiled into any caller within the assembly and a
    /// change takes effect only after rebuilding.
    /// </summary>
    static class XPSNamespace
    {
        /// <summary>
        /// Refers to the prefix for the XMLOPtimize namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLOptimize_Prefix = @"xop";

        /// <summary>
        /// Refers to the uri for the XMLOPtimize namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLOptimize_URI = @"http://www.w3.org/2004/08/xop/include";

        /// <summary>
        /// Refers to the prefix for the XMLSchema namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLSchema_Prefix = @"xsd";

        /// <summary>
        /// Refers to the uri for the XMLSchema namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLSchema_URI = @"http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Refers to the prefix for the XMLSchemaInstance namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLSchemaInstance_Prefix = @"xsi";

        /// <summary>
        /// Refers to the uri for the XMLSchemaInstance namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string XMLSchemaInstance_URI = @"http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Refers to the prefix for the PrintSchemaFramework namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string PrintSchemaFramework_Prefix = @"psf";

        /// <summary>
        /// Refers to the uri for the PrintSchemaFramework namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string PrintSchemaFramework_URI = @"http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";

        /// <summary>
        /// Refers to the prefix for the PrintSchemaKeywords namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string PrintSchemaKeywords_Prefix = @"psk";

        /// <summary>
        /// Refers to the uri for the PrintSchemaKeywords namespace
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string PrintSchemaKeywords_URI = @"http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";

        /// <summary>
        /// for brPrint private 
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string BrPrivate_Prefix = @"ns0001";
        /// <summary>
        /// for brTicket private 
        /// </summary>
        /// <newfeature name="V2.9.0.0"/>
        public const string BrPrivate_URI = @"http://schemas.rendatix.info/mfc/printing/2006/11/printschemakeywords";
    }
}
