/*
 * Asks the HTTP-to-USB bridge for the URL of a USB device identified by vendor and product IDs,
 * after first checking that the bridge can be reached.
 */
using Norvirex.AppDevKit.Query2.Device.USB;
using HttpToUsbBridgeClient;
using static HttpToUsbBridgeClient.BridgeClient;

namespace Rendatix.AppDevKit.Query2.Communication.USB.HttpOverUSB
{
    /// <summary>
    /// Util class
    /// </summary>
    public static class HttpOverUsbUtils
    {
        /// <summary>
        /// 取得
        /// </summary>
        public static (ResultCode, string) GetDeviceUrlViaHttpOverUsbBridge(int venderId, int productId)
        {
            var bridgeClient = new BridgeClientWrapper("Rendatix");
            var checkResult = bridgeClient.CanConnectToBridge();
            if (checkResult != ResultCode.NoErrors)
            {
                // An unreachable bridge throws rather than returning a code, so callers see an
                // exception instead of an empty URL.
                throw new HttpOverUSBBridgeException($"client can't connect to bridge [{checkResult}]");
            }

            // "x04" formats each ID as four-digit lowercase hex, e.g. 1234 becomes "04d2".
            var outputTuple = bridgeClient.GetDeviceUrl(venderId.ToString("x04"),
                productId.ToString("x04"),
                string.Empty);

            var (resultCode, deviceUrl) = outputTuple;
            if (resultCode != ResultCode.NoErrors)
            {
                return (resultCode, string.Empty);
            }
            return (resultCode, deviceUrl);
        }
    }
}
