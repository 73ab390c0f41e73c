/*
 * Backs the second of the two pages added together when AF is a supported service. LinkCommand
 * reads SubscriptionAFURL from the settings each time it runs, skips a null or empty value, and
 * swallows any exception from Process.Start.
 */
using EasySetup.Core;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class AFServiceP2ViewModel : InformationContentViewModelBase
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
