/*
 * Laser consumables page for the CH region; LinkCommand passes its string parameter, the URL,
 * directly to Process.Start each time it is executed.
 */
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class LaserConsumablesCHViewModel : InformationContentViewModelBase
    {
        public LaserConsumablesCHViewModel()
        {

        }

        public RelayCommand<string> LinkCommand => linkCommand ?? (linkCommand = new RelayCommand<string>((url) =>
        {
            Process.Start(url);
        }));
        private RelayCommand<string> linkCommand = null;
    }
}
