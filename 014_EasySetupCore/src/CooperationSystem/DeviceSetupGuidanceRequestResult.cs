/*
 * Immutable outcome of a setup-guidance request: an error code plus the guidance URL, which stays
 * null when none is given, as on connection failure.
 */
namespace EasySetup.Core.CooperationSystem
{
    public class DeviceSetupGuidanceRequestResult
    {
        public DeviceSetupGuidanceRequestError Error { get; }
        public string SetupGuidanceUrl { get; }

        public DeviceSetupGuidanceRequestResult(DeviceSetupGuidanceRequestError error, string guidanceUrl = null)
        {
            Error = error;
            SetupGuidanceUrl = guidanceUrl;
        }

    }
}
