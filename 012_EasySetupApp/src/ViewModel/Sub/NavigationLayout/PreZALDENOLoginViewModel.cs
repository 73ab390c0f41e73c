/*
 * Handles a login step hosted in a web view whose behavior comes from the base class. Its next
 * view depends on whether a WLAN wizard package URL exists. It checks the standard URL first and
 * then the ODM URL, the same lookup used to pick the wizard in PreDeviceSearchViewModel. On exit,
 * it records the login outcome in the service setup log and completes that log.
 */
using EasySetup.Core;
using EasySetup.Core.PackageControl;
using Microsoft.Web.WebView2.Wpf;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class PreZALDENOLoginViewModel : ZALDENOLoginWebViewBaseModel
    {
        public override SubViewID ViewID => SubViewID.PreZALDENOLginView;

        public override SubViewID NextViewID
        {
            get
            {
                // Without any wizard package URL, the interface choice is skipped and the flow
                // goes to ConnectGuidanceView.
                if (!this.IsWiFiSupportModel()) {
                    return SubViewID.ConnectGuidanceView;
                }


                return SubViewID.SelectInterfaceView;
            }
        }

        public PreZALDENOLoginViewModel(SetupInformationContainer container, NavigationStepID stepID = NavigationStepID.RendatixOnline) :
            base(container, stepID, false)
        {
        }

        internal override async Task WriteLogWithExit()
        {
            // write login status
            var isLoggedIn = !string.IsNullOrEmpty(this.SetupInformationContainer.zaldeNoToken);
            // Priority order: a non-empty token gives Passed, then isSkipedWithError gives Error,
            // and otherwise the result is Skip.
            Core.Log.BplusServiceSetupLogInformation.Instance.AccountLoginResult =
                isLoggedIn ? Core.Log.BplusServiceSetupLogInformation.LoginResultType.Passed :
                isSkipedWithError ? Core.Log.BplusServiceSetupLogInformation.LoginResultType.Error :
                Core.Log.BplusServiceSetupLogInformation.LoginResultType.Skip;

            await Core.Log.BplusServiceSetupLogInformation.Instance.OnSetupCompleted(null, null);
        }


        /// <summary>
        /// Returns true if either the standard or the ODM wizard has a non-null, non-empty
        /// default-language URL.
        /// </summary>
        private bool IsWiFiSupportModel() {
            string tmpUrl = default;
            // If wlanwizard/wlanwizardodm URL is not NULL then only call Wi-Fi flow
            tmpUrl = this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizPackageInfo()
                ?.GetDefaultFileLanguageInfo()?.URL;

            if (string.IsNullOrEmpty(tmpUrl))
            {
                tmpUrl = this.SetupInformationContainer.DownloadListRequestResult?.GetWlanWizOdmPackageInfo()
                    ?.GetDefaultFileLanguageInfo()?.URL;

                if (string.IsNullOrEmpty(tmpUrl))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
