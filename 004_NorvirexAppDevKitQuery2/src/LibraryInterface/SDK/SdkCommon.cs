using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.LibraryInterface.SDK
{
    /// <summary>
    /// SDKのインク・トナー色　旧API版DeviceInformation.cs	直下MaintenanceInformation.cs	static class SupplyInformation{}より抜粋
    /// Enumeration value representing the ink toner color.
    /// </summary>
    public enum SdkInkTonerColorType
    {
        /// <summary>
        /// This enum starts at zero, one lower than InkTonerColorType, so Cyan is 1 here but 2
        /// there; convert by member, not by cast.
        /// </summary>
        Black = 0,
        Cyan = 1,
        Magenta = 2,
        Yellow = 3,
    }

    /// <summary>
    /// SDKのインク・トナー状態　旧API版DeviceInformation.cs	直下MaintenanceInformation.cs	static class SupplyInformation{}より抜粋
    /// Enumeration value representing the status of the ink toner.
    /// </summary>
    public enum SdkInkTonerStatusType
    {
        /// <summary>
        /// Values match SuppliesStatusType for the shared states, so those states carry the same
        /// number in both enums.
        /// </summary>
        Ready = 1,
        /// <summary>
        /// Takes 2 implicitly, one after Ready.
        /// </summary>
        NearEmpty,
        Empty = 3,
        NoCartridge = 4,
        /// <summary>
        /// Keeps the value 7 used by SuppliesStatusType, so the numbering has gaps from 5 to 6.
        /// </summary>
        CartridgeError = 7,
        Unknown = -1,
    }

}
