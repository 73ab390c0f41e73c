/*
 * Saves, loads and deletes stored token info; the API service reads AccessToken from it and
 * deletes it after a 401.
 */
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO
{
    public interface IZaldenoAccountService
    {
        Task<bool> SaveZaldenoAccountInfo(TokenInfo tokenInfo);

        Task<TokenInfo> LoadZaldenoAccountInfo();

        Task<bool> DeleteZaldenoAccountInfo();
    }
}
