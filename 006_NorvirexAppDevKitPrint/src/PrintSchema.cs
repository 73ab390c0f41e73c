namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// The print schema namespaces the custom XPS ticket and capability elements are written in.
    /// </summary>
    internal static class PrintSchema
    {
        internal static class Namespaces
        {
            /// <summary>The public print schema keywords (prefix "psk").</summary>
            public const string PSFKeywords = XPSNamespace.PrintSchemaKeywords_URI;

            /// <summary>The maker's private keywords (prefix "ns0001").</summary>
            public const string BRFKeywords = XPSNamespace.BrPrivate_URI;
        }
    }
}
