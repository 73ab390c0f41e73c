/*
 * Reads a device's client status by IP address over SNMP, returned as an integer MibResult.
 */
namespace TorvoVia.ZALDENO.MIB
{
    public interface IQueryBocService
    {
        MibResult<int> GetBrMySoraClientStatus(string ipAddress);
    }
}
