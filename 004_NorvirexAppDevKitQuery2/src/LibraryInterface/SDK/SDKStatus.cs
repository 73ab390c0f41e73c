using Norvirex.AppDevKit.Query2.Device.DeviceInfo;

namespace Norvirex.AppDevKit.Query2.LibraryInterface.SDK
{
    /// <summary>
    /// SDKのエラー種別　旧API版BrDeviceAccessEnums.cs
    /// ErrorTypeより抜粋
    /// </summary>
    public enum QuerySDKErrorType
    {
        /// <summary>Failed to communicate</summary>
        FailedToCommunicate,
        /// <summary>Failed to communicate since another application was communicating.</summary>
        FailedToCommunicateBecauseAnotherApplicationIsCommunicating,
        /// <summary>canceled</summary>
        Canceled,
    }
    /// <summary>
    /// SDKの機能　旧API版BrDeviceAccessEnums.cs
    /// Enumeration of the functions to check the kind of function.
    /// We define a function name of the device information by updating as.
    /// </summary>
    public enum Capability
    {
        /// <summary>Status information</summary>
        QueryStatus,
        /// <summary>Firmware information</summary>
        QueryFirmwareInfomation,
    }
}
