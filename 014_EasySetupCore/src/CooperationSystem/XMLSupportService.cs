using System.Net;

namespace EasySetup.Core.CooperationSystem
{
    /// <summary>
    /// Text from the model-list XML: character references the server escaped twice (for example
    /// "&amp;#174;") are still references after the XML is read; they are turned into their characters.
    /// </summary>
    public static class XMLSupportService
    {
        public static string ReplaceSpecialCharacters(string text)
        {
            return text == null ? null : WebUtility.HtmlDecode(text);
        }
    }
}
