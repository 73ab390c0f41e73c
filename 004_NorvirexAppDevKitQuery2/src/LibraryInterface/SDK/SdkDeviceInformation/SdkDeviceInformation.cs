using System.Net.Sockets;
using System.Xml.Serialization;
namespace Norvirex.AppDevKit.Query2.LibraryInterface.SDK.SdkDeviceInformation
{
    /// <summary>
    /// 接続形態　旧API版Device.cs
    /// Enumeration value representing the connection type.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Zero is USB, so an unset connection type reads as USB.
        /// </summary>
        USB = 0,
        IPv4Network = 1,
    }
    /// <summary>
    /// 旧API版Device.cs	直下BrDevice.cs	class Device{}
    /// Enumeration value representing the product category.
    /// </summary>
    public enum DeviceCategory
    {
        /// <summary>
        /// Zero is Inkjet, so an unset category reads as inkjet.
        /// </summary>
        Inkjet = 0,
        LaserOrLED = 1,
        DocumentScanner = 2,
    };
}
