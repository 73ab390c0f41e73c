using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.ZALDENO;
using System;
using System.Diagnostics;

namespace EasySetup.Core.MIB
{
    /// <summary>
    /// Opens the device's own web page (its administrator settings) in the default browser, so that
    /// the user can mend what a failed cloud link reported: over the network at the device's IP
    /// address, over USB through the HTTP-to-USB bridge's URL for it.
    /// </summary>
    public class OpenEwsService
    {
        private readonly FoundDeviceInfo deviceInfo;

        public OpenEwsService(FoundDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public void OpenAdminPage(LinkBocZaldenoError error, DeviceInterfaceService.NetworkInterfaceTypes interfaceType)
        {
            var url = deviceInfo.ConnectionType == ConnectionTypes.USB
                ? deviceInfo.BridgeInfo?.URL
                : $"http://{deviceInfo.IpAddress}/";
            DebugLog.WriteLog($"Open admin page for {error} ({interfaceType}): {url}", DebugLog.LogTypeDebug);
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLog("Failed to open the admin page.", DebugLog.LogTypeCritical, ex);
            }
        }
    }
}
