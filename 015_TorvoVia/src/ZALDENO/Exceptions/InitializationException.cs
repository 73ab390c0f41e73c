/*
 * Abstract base for initialization errors; it forwards the location id, value and message
 * unchanged to RemoteException.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化時に発生する例外
    /// </summary>
    public abstract class InitializationException : RemoteException
    {
        protected InitializationException(byte locationId, int value, string message) : base(locationId, value, message)
        {
        }
    }
}
