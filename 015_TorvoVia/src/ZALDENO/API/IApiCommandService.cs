/*
 * Sends an ApiCommand and returns the parsed body, or a 2xx flag, together with the status code.
 */
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.API
{
    public interface IApiCommandService
    {
        Task<ApiCommandResult<T>> ExecuteCommand<T>(ApiCommand command) where T : class;
        Task<ApiCommandResult<bool>> ExecuteCommand(ApiCommand command);
    }
}
