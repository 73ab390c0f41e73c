/*
 * Runs the ZALDENO login page as a sub-view of the Subscription step and records on exit whether a
 * login token was obtained.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core.Log;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class ZALDENOLoginWebViewModel : ZALDENOLoginWebViewBaseModel
    {
        public override SubViewID ViewID => SubViewID.ZALDENOLoginWebView;
        public override SubViewID BackViewID => SubViewID.Undefined;
        public override SubViewID NextViewID => this.nextViewID;

        public ZALDENOLoginWebViewModel(SetupInformationContainer container) : base(container, NavigationStepID.Subscription, true)
        {
            // Default next view; the base Initialize replaces it with BOCBOLLinkView when a token
            // exists or login succeeds.
            this.nextViewID = SubViewID.SetupCompleteView;
        }

        internal override async Task WriteLogWithExit()
        {
            var isLoginCompleted = !string.IsNullOrEmpty(this.SetupInformationContainer.zaldeNoToken);
            BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(isLoginCompleted);

            // Only a missing token finishes the setup log here, passing the selected device and
            // the product name.
            if (!isLoginCompleted)
            {
                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(this.SetupInformationContainer.SelectedDeviceInfo, this.SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);
            }
        }
    }
}
