/*
 * Backs an information page whose LinkCommand opens the SubscriptionAFURL from the application's
 * web URL settings. A missing settings section or an empty URL makes the command do nothing, and
 * any exception from Process.Start is caught and ignored.
 */
using EasySetup.Core;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class AFServiceP1ViewModel : InformationContentViewModelBase
    {
        private RelayCommand linkCommand = null;
        public RelayCommand LinkCommand => linkCommand ?? (linkCommand = new RelayCommand(() =>
        {
            Show();
        }));

        private void Show()
        {
            string url = ApplicationService.Instance.Settings.WebUrlInformation?.SubscriptionAFURL;

            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    Process.Start(url);
                }
                catch
                {

                }
            }
        }
    }
}
