using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using static EasySetup.Core.CooperationSystem.ProductInfo;

namespace EasySetup.Core.CooperationSystem
{
    /// <summary>
    /// Fetches the supported-model list per country, language and OS, then applies the allow and
    /// exclusion filters from settings.
    /// </summary>
    public class SupportModelRequestService
    {
        private static readonly string SERVER_URL_FORMAT_FOR_RELEASE = @"https://update.vendor.example/device/redirect.aspx?country={0}&lang={1}&os={2}&redirecttype=7";
        /// <summary>
        /// This development address uses plain http, unlike the release address.
        /// </summary>
        private static readonly string SERVER_URL_FORMAT_FOR_DEVELOPMENT = @"http://qas.update.vendor.example/device/redirect.aspx?country={0}&lang={1}&os={2}&redirecttype=7";

        public async Task<SupportModelRequestResult> GetSupportModelList()
        {
            var overwriteSettings = ApplicationService.Instance.Settings?.DebugInformation?.SupportModelRequestResultOverwrite;

            if (overwriteSettings != null)
            {
                await Task.Delay(overwriteSettings.SleepTimeMilliSec);

                ProductInfo productInfo = null;
                // Even on a fixed file on network drive, when you run in debug model and release mode, overrided setting file is happened to be specfied by relative path.
                // This behaviour is caused by the directory that current is specified by system. So I should get absolute path using System.IO.Path.
                // Moveover, when you run application from log collection tools on releasemode(.exe), the current directory will be log folder.
                // so you should check both.
                string fileForAppPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), overwriteSettings.ProductInfoFilePath);
                // The path is tried first relative to the executable's folder and then as given,
                // which resolves against the current directory.
                if (File.Exists(fileForAppPath))
                {
                    DebugLog.WriteLog("Overwrite ProductInfo setting information has been applied.(in App Executing Path)", DebugLog.LogTypeTrace);
                    productInfo = Deserialize(fileForAppPath);
                    FilterModels(productInfo);
                }
                else if (File.Exists(overwriteSettings.ProductInfoFilePath))
                {
                    DebugLog.WriteLog("Overwrite ProductInfo setting information has been applied.", DebugLog.LogTypeTrace);
                    productInfo = Deserialize(overwriteSettings.ProductInfoFilePath);
                    FilterModels(productInfo);
                }
                else
                {
                    // If none, create empty productinfo.
                    productInfo = new ProductInfo
                    {
                        ProductInfoCountries = new List<ProductInfoCountry>()
                    {
                    },
                        Result = ProductInfo.ResultCodeSuccess
                    };
                }

                // An empty error value is written back as "None" into the shared settings before
                // the result is built.
                if (string.IsNullOrEmpty(overwriteSettings.SupportModelRequestErrorValue))
                {
                    overwriteSettings.SupportModelRequestErrorValue = SupportModelRequestError.None.ToString();
                }

                return new SupportModelRequestResult(overwriteSettings.SupportModelRequestError, productInfo);
            }

            var url = CreateUrl();
            DebugLog.WriteLog($"URL on requesting support models :", DebugLog.LogTypeDebug, url);
            var webRequestService = new WebRequestService();

            using (var response = await webRequestService.GetRequestResponse(url))
            {
                switch (response.Error)
                {
                    case WebRequestError.None:
                        // Filtering runs on the parsed result, including the empty placeholder
                        // returned after a parse failure.
                        var productInfo = ProductInfo.Deserialize(response.Stream);
                        FilterModels(productInfo);
                        return new SupportModelRequestResult(SupportModelRequestError.None, productInfo);
                    default:
                        // Every transport error is reported as ConnectionFailure without a
                        // ProductInfo.
                        return new SupportModelRequestResult(SupportModelRequestError.ConnectionFailure);
                }
            }
        }       

        private static string CreateUrl()
        {
            var environmentInfo = EnvironmentService.GetEnvironmentInfo();
            // Only an explicit true selects the development server; otherwise the release address
            // is used.
            var url = ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite(string.Format(
                ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.UseDevelopmentCooperationSystemServer == true ? SERVER_URL_FORMAT_FOR_DEVELOPMENT : SERVER_URL_FORMAT_FOR_RELEASE,
                environmentInfo.CountryCode, environmentInfo.LanguageCode, environmentInfo.OSCode));
            return url;
        }

        /// <summary>
        /// Rebuilds each country's product list in place. Exclusion wins over allowance, and an
        /// empty or null allow list allows every product. Example: allow {A,B} with exclude {B}
        /// keeps only A.
        /// </summary>
        private static void FilterModels(ProductInfo productInfo)
        {
            var allowModelNames = ApplicationService.Instance.Settings?.CustomizeInformation?.ModelFilterInformation?.AllowModelNames;
            var exclusionModelNames = ApplicationService.Instance.Settings?.CustomizeInformation?.ModelFilterInformation?.ExclusionModelNames;

            // Apply filter for each countries.
            foreach (var country in productInfo.ProductInfoCountries)
            {
                var validModelsList = new List<Product>();
                // A country whose ProductList is null throws here, since the element is not
                // defaulted.
                foreach (var product in country.ProductList)
                {
                    // Is this model exculded? if any matches, this model should execute continue
                    if (exclusionModelNames != null && exclusionModelNames.Any(e => string.Equals(e, product.Name)))
                        continue;

                    // want allow models, this model is contained in allow model list?
                    if (allowModelNames != null && allowModelNames.Count > 0 && !allowModelNames.Any(e=>string.Equals(e, product.Name)))
                        continue;

                    // all condition had been matched
                    validModelsList.Add(product);
                }

                // replace reduced list
                country.ProductList = validModelsList;
            }
        }
    }

}
