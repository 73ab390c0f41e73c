using System.Diagnostics;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;

namespace EasySetup.Core.BidServer
{
    /// <summary>
    /// A web page about the found device, opened in the browser; each page builds its own URL.
    /// </summary>
    public abstract class BidWebServiceBase
    {
        protected const string APP_KEY = "ESWin";

        protected string ModelName { get; }
        protected string SerialNumber { get; }

        protected BidWebServiceBase(FoundDeviceInfo foundDeviceInfo)
        {
            ModelName = foundDeviceInfo?.ModelNameWithoutVendorName;
            SerialNumber = foundDeviceInfo?.SerialNumber;
        }

        protected abstract string CreateUrl();

        /// <summary>
        /// Opens the page; false when no URL could be built or the browser could not be started.
        /// </summary>
        public bool Show()
        {
            string url = CreateUrl();
            DebugLog.WriteLog("Bid web page URL:", DebugLog.LogTypeDebug, url);
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            try
            {
                Process.Start(url);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
