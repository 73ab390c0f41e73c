/*
 * Laser consumables page added first for every laser device type, before the region page;
 * LinkCommand hands its string parameter to Process.Start.
 */
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class LaserConsumablesCommonViewModel : InformationContentViewModelBase
    {
        public LaserConsumablesCommonViewModel()
        {

        }

        public RelayCommand<string> LinkCommand => linkCommand ?? (linkCommand = new RelayCommand<string>((url)=>
        {
            Process.Start(url);
        }));
        private RelayCommand<string> linkCommand = null;
    }
}
