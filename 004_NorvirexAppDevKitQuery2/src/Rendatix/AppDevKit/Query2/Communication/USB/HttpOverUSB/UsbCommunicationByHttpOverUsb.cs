/*
 * Finds a USB-attached device's URL through the bridge, then runs the date and time sync against
 * that device over HTTP.
 */
using HttpToUsbBridgeClient;
using System.Threading;
using System.Threading.Tasks;
using Rendatix.AppDevKit.Query2.Communication.Command.PhoenixCommand.SyncDeviceDateTimeMIB;
using static Rendatix.AppDevKit.Query2.Communication.USB.HttpOverUSB.HttpOverUsbUtils;

namespace Rendatix.AppDevKit.Query2.Communication.USB.HttpOverUSB
{
    public static class UsbCommunicationByHttpOverUsb
    {
        /// <summary>
        /// sync date
        /// </summary>
        public static async Task<bool> SetTimeSyncViaHttp(int venderId, int productId, CancellationToken? token = null)
        {
            var (resutlCode, deviceUrl) = GetDeviceUrlViaHttpOverUsbBridge(venderId, productId);

            // Only the URL is checked; a failed lookup already returns an empty URL, so the result
            // code is not needed here.
            if (string.IsNullOrEmpty(deviceUrl))
            {
                return false;
            }

            return await new SyncDeviceDateTimePhoenixCommand().SyncDateAsyncViaPhoenixAsync(deviceUrl.Replace("http://", ""), token).ConfigureAwait(false);
        }
    }
}
