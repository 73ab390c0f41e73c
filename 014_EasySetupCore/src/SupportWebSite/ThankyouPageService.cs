/*
 * Supplies the thank-you page address for a found device by filling the configured URL template.
 * The template's placeholders {0} to {5} receive, in order, the country code, language code, model
 * name, serial number, BID and app key. A missing template or any exception yields null.
 */
using EasySetup.Core.BidServer;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.SupportWebSite
{
    public class ThankyouPageService : BidWebServiceBase
    {
        public ThankyouPageService(FoundDeviceInfo foundDeviceInfo) : base(foundDeviceInfo)
        {
        }

        protected override string CreateUrl()
        {
            try
            {
                // Settings is dereferenced without ?., so a null Settings throws; the catch below
                // then turns that into a null result.
                string url = ApplicationService.Instance.Settings.WebUrlInformation?.ThankyouPageURL;
                if (!string.IsNullOrEmpty(url))
                {
                    EnvironmentInfo envInfo = EnvironmentService.GetEnvironmentInfo();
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
