/*
 * Looks up the URL through which a USB device, identified by vendor and product id, can be reached
 * through a local HTTP-to-USB bridge, and records whether the lookup succeeded.
 */
namespace EasySetup.Core.MIB.HttpToUsb
{
    public class HttpToUsbBridgeInfo
    {
        public string URL { get; set; }
        public int VenderId { get; set; }
        public int ProductId { get; set; }
        public bool IsEnable { get; set; }

        public HttpToUsbBridgeInfo(int venderId, int productId)
        {
            this.VenderId = venderId;
            this.ProductId = productId;
            // The lookup runs during construction, so URL and IsEnable are set as soon as the
            // object exists.
            CreateUrl();
        }

        public void CreateUrl()
        {
            var bridgeResult = GetDeviceUrlViaHttpOverUsbBridge(this.VenderId, this.ProductId);
            var resultCode = bridgeResult.Item1;
            var url = bridgeResult.Item2;
            if (resultCode == HttpToUsbBridgeClient.BridgeClient.ResultCode.NoErrors)
            {
                this.URL = url;
                IsEnable = true;
                return;
            }
            // Any result code other than NoErrors leaves URL as the empty string and IsEnable
            // false, so callers should test IsEnable before using URL.
            URL = "";
            IsEnable = false;
        }

        public static (HttpToUsbBridgeClient.BridgeClient.ResultCode, string) GetDeviceUrlViaHttpOverUsbBridge(int venderId, int productId)
        {
            var bridgeClientWrapper = new HttpToUsbBridgeClient.BridgeClientWrapper("Rendatix");
            bridgeClientWrapper.CanConnectToBridge();
            // The ids are formatted as four-digit lowercase hex, so 1234 becomes "04d2".
            var (resultCode, url) = bridgeClientWrapper.GetDeviceUrl(venderId.ToString("x04"), productId.ToString("x04"), "");
            // A failed lookup always returns an empty URL along with its code.
            if (resultCode != HttpToUsbBridgeClient.BridgeClient.ResultCode.NoErrors)
            {
                return (resultCode, string.Empty);
            }
            return (resultCode, url);
        }
    }
}
