/*
 * Declares checks for a stored account token and for joined service types.
 */
using EasySetup.Core.ZALDENO;
using System.Threading.Tasks;

namespace EasySetup.Core.BPlus
{
    public interface IBPlusSetUpService
    {
        Task<bool> CheckExistAccountToken(bool forceReload);
        bool HasServiceJoined(ServiceType type);
    }
}
