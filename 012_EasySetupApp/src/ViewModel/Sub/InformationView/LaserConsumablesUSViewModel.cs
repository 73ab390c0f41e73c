/*
 * Laser consumables page for the US region, followed by AF or AFB1 pages when supported;
 * LinkCommand hands its string parameter to Process.Start.
 */
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class LaserConsumablesUSViewModel : InformationContentViewModelBase
    {
        public LaserConsumablesUSViewModel()
        {

        }

        public RelayCommand<string> LinkCommand => linkCommand ?? (linkCommand = new RelayCommand<string>((url) =>
        {
            Process.Start(url);
        }));
        private RelayCommand<string> linkCommand = null;
    }
}
