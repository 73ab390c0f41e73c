/*
 * Connection kinds with no explicit values, so Undefined is 0, the default.
 */
namespace EasySetup.Core.DeviceSearching
{
    public enum ConnectionTypes
    {
        Undefined,
        USB,
        Network
    }
}
