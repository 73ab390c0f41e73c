/*
 * Builds and rotates the list of information pages shown in a frame during setup.
 * UpdateInformationContentCollection rebuilds InformationContentCollection from the device type,
 * the environment's region and country, and the subscription services supported for the selected
 * product. StartDisplayInformation then cycles CurrentCotent through that list, pausing for each
 * page's own display time. ViewLoadedCommand builds an initial list and starts the loop,
 * ChangeDeviceType rebuilds the list while the loop keeps running, and StopLoop sets the flag that
 * ends it.
 */
using EasySetup.Core;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InformationFrameViewModel : ViewModelBase
    {
        /// <summary>
        /// Polling interval used while the list is empty, so the loop waits instead of spinning
        /// until a rebuild fills it.
        /// </summary>
        private const int NO_ITEM_DISPLAY_TIME_MILLI_SEC = 3000;
        private SetupInformationContainer container;
        /// <summary>
        /// Cleared when the loop starts and set by StopLoop; the loop reads it only after a delay,
        /// so a stop takes effect once the current wait ends.
        /// </summary>
        private bool loopExit;

        private EnvironmentInfo environmentInfo;

        /// <summary>
        /// The same list instance is cleared and refilled in place, and the display loop re-reads
        /// Count on every step, so a rebuild during display is picked up without restarting.
        /// </summary>
        public List<InformationContentViewModelBase> InformationContentCollection { get; } = new List<InformationContentViewModelBase>();

        private InformationContentViewModelBase currentContent;
        public InformationContentViewModelBase CurrentCotent
        {
            get { return currentContent; }
            set
            {
                // Skips the change notification when the same page is assigned again, e.g. when
                // the list holds one page and the loop keeps selecting it.
                if(currentContent != value)
                {
                    currentContent = value;
                    RaisePropertyChanged(() => CurrentCotent);
                }
            }
        }

        public InformationFrameViewModel(SetupInformationContainer container)
        {
            this.container = container;
            // Region and country are read once here, and every later rebuild uses this snapshot.
            this.environmentInfo = EnvironmentService.GetEnvironmentInfo();
      
        }

        public void ChangeDeviceType(DeviceType deviceType, DeviceClass deviceClass, string seriesID)
        {
            UpdateInformationContentCollection(deviceType, deviceClass, seriesID);
        }

        public void StopLoop()
        {
            loopExit = true;
        }

        #region Create list

        /// <summary>
        /// Clears the list, appends device pages by device type and region, then appends the two
        /// CreativeCenter pages outside JP; a DeviceType not in the switch, such as Undefined, adds
        /// no device pages. Example: US region, laser printer, product supporting AF gives Common,
        /// US, AFServiceP1, AFServiceP2, CreativeCenterP1, CreativeCenterP2, six pages; a JP inkjet
        /// gives only the three JP ink pages.
        /// </summary>
        private void UpdateInformationContentCollection(DeviceType deviceType, DeviceClass deviceClass, string? seriesID = null)
        {
            string profuctName = this.container.SelectedProduct?.Product?.Name ?? string.Empty;
            // No product or no subscription section yields an empty service list, so no
            // subscription pages are added.
            var serviceIDs = ApplicationService.Instance.Settings.SubscriptionServiceInformation?.GetSupportedService(profuctName) ?? new List<SubscriptionServiceID>();

            InformationContentCollection.Clear();

            switch (deviceType)
            {
                case DeviceType.ColorLaser_PRT:
                case DeviceType.MonoLaser_PRT:
                case DeviceType.ColorLaser_FB:
                case DeviceType.MonoLaser_FB:
                    {
                        InformationContentCollection.Add(new LaserConsumablesCommonViewModel());


                        switch (environmentInfo.RegionType)
                        {
                            case EnvironmentRegionType.US:
                            {
                                InformationContentCollection.Add(new LaserConsumablesUSViewModel());
                                // AF is checked first, so a product supporting both AF and AFB1
                                // gets only the two AF pages.
                                if (serviceIDs.Contains(SubscriptionServiceID.AF))
                                {
                                    InformationContentCollection.Add(new AFServiceP1ViewModel());
                                    InformationContentCollection.Add(new AFServiceP2ViewModel());
                                }
                                else if (serviceIDs.Contains(SubscriptionServiceID.AFB1))
                                {
                                    InformationContentCollection.Add(new AFB1ServiceP1ViewModel());
                                }
                                else if (serviceIDs.Contains(SubscriptionServiceID.B1))
                                {
                                }
                                break;
                            }
                            case EnvironmentRegionType.JP:
                                InformationContentCollection.Add(new LaserConsumablesJPViewModel());
                                break;
                            case EnvironmentRegionType.CH:
                                InformationContentCollection.Add(new LaserConsumablesCHViewModel());
                                break;
                            case EnvironmentRegionType.EU:
                                InformationContentCollection.Add(new LaserConsumablesEUViewModel());
                                break;
                            default:
                                InformationContentCollection.Add(new LaserConsumablesEUViewModel());
                                break;
                        }

                        break;
                    }
                case DeviceType.Inkjet_PRT:
                case DeviceType.Inkjet_FB:
                {
                    switch (environmentInfo.RegionType)
                    {
                        case EnvironmentRegionType.US:
                        {
                            // Within the US region, country codes ca and br, compared
                            // case-insensitively, get the US ink pages; every other US-region
                            // country gets the two Genuine pages.
                            if (string.Equals(environmentInfo.CountryCode, "ca", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(environmentInfo.CountryCode, "br", StringComparison.OrdinalIgnoreCase))
                            {
                                InformationContentCollection.Add(new InkConsumablesUSP1ViewModel());
                                InformationContentCollection.Add(new InkConsumablesEUCHUSP2ViewModel());
                                InformationContentCollection.Add(new InkConsumablesUSP3ViewModel());
                            }
                            else
                            {
                                InformationContentCollection.Add(new InkConsumablesGenuineP1ViewModel());
                                InformationContentCollection.Add(new InkConsumablesGenuineP2ViewModel());
                            }
                            break;
                        }
                        case EnvironmentRegionType.JP:
                            InformationContentCollection.Add(new InkConsumablesJPP1ViewModel());
                            InformationContentCollection.Add(new InkConsumablesJPP2ViewModel());
                            // This is the only page that receives the chosen language, so it can
                            // tell whether Japanese is selected.
                            InformationContentCollection.Add(new InkConsumablesJPP3ViewModel(container.SelectedLangID));
                            break;
                        case EnvironmentRegionType.CH:
                            InformationContentCollection.Add(new InkConsumablesEUCHP1ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHUSP2ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHP3ViewModel());
                            break;
                        case EnvironmentRegionType.EU:
                            InformationContentCollection.Add(new InkConsumablesEUCHP1ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHUSP2ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHP3ViewModel());
                            break;
                        default:
                            InformationContentCollection.Add(new InkConsumablesEUCHP1ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHUSP2ViewModel());
                            InformationContentCollection.Add(new InkConsumablesEUCHP3ViewModel());
                            break;
                    }
                    break;
                }
            }

            // CreativeCenter
            if (environmentInfo.RegionType != EnvironmentRegionType.JP)
            {
                InformationContentCollection.Add(new CreativeCenterP1ViewModel(this.container.SelectedDeviceInfo));
                InformationContentCollection.Add(new CreativeCenterP2ViewModel(this.container.SelectedDeviceInfo));
            }

        }

        #endregion

        #region functions
        /// <summary>
        /// Runs until StopLoop sets loopExit. An empty list is re-checked every 3000 ms; otherwise
        /// each page is shown for its own DISPLAY_TIME_MILLI_SEC, and after the last page the outer
        /// loop starts again at index 0.
        /// </summary>
        private async Task StartDisplayInformation()
        {
            loopExit = false;
            while(loopExit == false)
            {
                if (InformationContentCollection.Count == 0)
                {
                    await Task.Delay(NO_ITEM_DISPLAY_TIME_MILLI_SEC);
                }
                else
                {
                    // Count is re-read each pass: if a rebuild shrinks the list from six pages to
                    // three while index is 4, the for loop ends and the outer loop restarts at the
                    // first page.
                    for(int index = 0; index < InformationContentCollection.Count; index++)
                    {
                        CurrentCotent = InformationContentCollection[index];
                        await Task.Delay(CurrentCotent.DISPLAY_TIME_MILLI_SEC);
                        if(loopExit) break;
                    }
                }
            }
        }
        #endregion

        #region Command

        public RelayCommand ViewLoadedCommand => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () => {
            // Undefined adds no device pages, so the first list holds only the CreativeCenter
            // pages outside JP and is empty in JP until ChangeDeviceType runs.
            UpdateInformationContentCollection(DeviceType.Undefined, DeviceClass.Undefined);
            // The command's task stays pending until StopLoop is called.
            await StartDisplayInformation();
        }));
        private RelayCommand viewLoadedCommand = null;
        #endregion
    }

}
