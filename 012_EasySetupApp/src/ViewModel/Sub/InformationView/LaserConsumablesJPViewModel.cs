/*
 * Laser consumables page for the JP region; LinkCommand opens the URL given as its string command
 * parameter by passing it to Process.Start.
 */
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class LaserConsumablesJPViewModel : InformationContentViewModelBase
    {
        public LaserConsumablesJPViewModel()
        {

        }

        public RelayCommand<string> LinkCommand => linkCommand ?? (linkCommand = new RelayCommand<string>((url) =>
        {
            Process.Start(url);
        }));
        private RelayCommand<string> linkCommand = null;
    }
}
