/*
 * Request errors that separate server connection failures from device connection failures; None is
 * 1.
 */
namespace EasySetup.Core.CooperationSystem
{
    public enum DeviceSetupGuidanceRequestError
    {
        Undefined = 0,
        None = 1,

        ServerConnectionFailure = 2,
        DeviceConnectionFailure = 3,
    }
}
