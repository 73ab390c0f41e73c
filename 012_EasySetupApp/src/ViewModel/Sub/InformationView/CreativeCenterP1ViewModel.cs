/*
 * Backs an information page whose link opens the creative center site for the device found during
 * search. The device info passed to the constructor is kept and handed to a new
 * CreativeCenterService each time the link command runs.
 */
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.BidServer;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight.Command;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class CreativeCenterP1ViewModel : InformationContentViewModelBase
    {
        private FoundDeviceInfo foundDeviceInfo;
        /// <summary>
        /// Gets the Link command.
        /// </summary>
        private RelayCommand? linkCommand;
        /// <summary>
        /// Gets the Link command.
        /// </summary>
        public RelayCommand LinkCommand
        {
            get
            {
                // Created on first read and cached in the field, so bindings share one command.
                return linkCommand
                    ?? (linkCommand = new RelayCommand(
                    () =>
                    {
                        // The field is set only in the constructor, so each click builds a service
                        // for that device.
                        BidWebServiceBase creativeCenterService = new CreativeCenterService(foundDeviceInfo);
                        creativeCenterService.Show();
                    }));
            }
        }
        public CreativeCenterP1ViewModel( FoundDeviceInfo foundDeviceInfo )
        {
            this.foundDeviceInfo = foundDeviceInfo;
        }
    }
}
