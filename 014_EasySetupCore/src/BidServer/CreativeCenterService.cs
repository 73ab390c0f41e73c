using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.BidServer
{
    /// <summary>
    /// The creative-center page for the found device, from the configured format string.
    /// </summary>
    public class CreativeCenterService : BidWebServiceBase
    {
        public CreativeCenterService(FoundDeviceInfo foundDeviceInfo) : base(foundDeviceInfo)
        {
        }

        protected override string CreateUrl()
        {
            try
            {
                string url = ApplicationService.Instance.Settings.WebUrlInformation?.CreativeCenterURL;
                if (!string.IsNullOrEmpty(url))
                {
                    EnvironmentInfo envInfo = EnvironmentService.GetEnvironmentInfo();
                    // Placeholders as in ThankyouPageURL: country, language, model, serial, BID, app key.
                    return string.Format(url, envInfo.CountryCode, envInfo.LanguageCode, ModelName, SerialNumber, BidManagementService.Instance.BID, APP_KEY);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
