/*
 * Holds access token response fields, all as strings, including expiry and state.
 */
namespace TorvoVia.ZALDENO
{
    public class TokenInfo
    {
        public string AccessToken{ get; set; }
        public string TokenType { get; set; }
        public string ExpiresIn{ get; set; }
        public string State { get; set; } 
    }
}
