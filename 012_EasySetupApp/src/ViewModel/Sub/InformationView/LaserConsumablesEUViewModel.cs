/*
 * Laser consumables page for the EU region and for any region not otherwise listed; LinkCommand
 * hands its string parameter to Process.Start.
 */
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class LaserConsumablesEUViewModel : InformationContentViewModelBase
    {
        public LaserConsumablesEUViewModel()
        {

        }

        public RelayCommand<string> LinkCommand => linkCommand ?? (linkCommand = new RelayCommand<string>((url) =>
        {
            Process.Start(url);
        }));
        private RelayCommand<string> linkCommand = null;
    }
}
