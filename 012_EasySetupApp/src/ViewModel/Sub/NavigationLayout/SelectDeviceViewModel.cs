/*
 * Runs the device-selection step of the setup navigation. It searches for printers that match the
 * selected product, lists them, and lets the user pick one before moving on. Loading the view
 * resets the per-step log results and starts a search. Each search clears the list, starts a
 * one-minute progress timer, and then either searches broadly (network, plus USB for wired/USB) or
 * queries a single IP address the user typed in. Each found device is checked and enriched on a
 * background callback, then added on the UI thread. The first addition, or the timer, ends the
 * progress state. Next stops the search, chooses the following view from the device's setup
 * states, and records the choice in the shared container and logs.
 */
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using static EasySetup.Core.SettingInformation.ApplicationSettings;
using EasySetup.Core.SSS;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static EasySetup.App.ViewModel.DispObj.TransitionButtonDispObj;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// Implements the two dialog listener interfaces so the IP-address and wizard-download dialogs
    /// can report back through the callback methods at the end of the class.
    /// </summary>
    public class SelectDeviceViewModel : NavigationLayoutViewModelBase, IInputIPAddressDialogListener, IWlanSetupWizardDownloadDialogListener
    {
        /// <summary>
        /// Progress is shown while a search runs and ListView once results are shown; Undefined is
        /// never assigned in this class.
        /// </summary>
        public enum DeviceSearchStateType
        {
            Undefined,
            Progress,
            ListView
        }

        /// <summary>
        /// 1000 * 60 = 60,000 ms, so a search with no results leaves the progress state after one
        /// minute.
        /// </summary>
        private const int SEARCHING_TIME_MILLISEC = 1000 * 60;

        private System.Timers.Timer timer = null;
        private SearchDeviceService searchDeviceService = null;

        private SearchInterfaceType selectedInterfaceType;

        public override SubViewID ViewID
        {
            get { return SubViewID.SelectDeviceView; }
        }
        /// <summary>
        /// Starts as SelectSoftwareView and is replaced by CheckNextViewID when Next is clicked.
        /// </summary>
        private SubViewID nextID = SubViewID.SelectSoftwareView;
        public override SubViewID NextViewID
        {
            get
            {
                return nextID;
            }
        }
        /// <summary>
        /// For wireless, Back reuses the PreDeviceSearchView's own back target, so that view is
        /// skipped on the way back; wired/USB returns to ConnectGuidanceView, and any other
        /// interface type yields Undefined.
        /// </summary>
        public override SubViewID BackViewID
        {
            get
            {
                switch (SetupInformationContainer.SelectedInterfaceType)
                {
                    case SearchInterfaceType.Wireless:
                        return SubViewModelContainer.Instance.Container[SubViewID.PreDeviceSearchView].BackViewID;
                    case SearchInterfaceType.WiredOrUSB:
                        return SubViewID.ConnectGuidanceView;
                    default:
                        return SubViewID.Undefined;
                }
            }
        }

        public override string ViewTitleName
        {
            get { return Resources.SELECT_DEVICE_VIEW_TITLE; }
            protected set { /* NOP */ }
        }

        /// <summary>
        /// Only Back and Next are visible. Next starts disabled and is switched by the
        /// SelectedDeviceInfo setter.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Back, true, true);
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Next, isVisible: true, isEnabled: false);
        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(TransitionButtonType.Undefined, false, false);

        public override bool IsWindowCloseEnabled
        {
            get { return true; }
            protected set { /* NOP */ }
        }

        /// <summary>
        /// Begins in Progress because loading the view immediately starts a search.
        /// </summary>
        private DeviceSearchStateType deviceSearchState = DeviceSearchStateType.Progress;

        public DeviceSearchStateType DeviceSearchState
        {
            get { return deviceSearchState; }
            set
            {
                if (deviceSearchState != value)
                {
                    deviceSearchState = value;
                    RaisePropertyChanged(() => this.DeviceSearchState);
                }
            }
        }

        public SearchInterfaceType SelectedInterfaceType
        {
            get { return selectedInterfaceType; }
            set
            {
                if (selectedInterfaceType != value)
                {
                    selectedInterfaceType = value;
                    RaisePropertyChanged(() => this.SelectedInterfaceType);
                }
            }
        }

        /// <summary>
        /// Called once from the constructor. The timer is created here but only starts counting in
        /// StartProgress.
        /// </summary>
        private void Initialize()
        {
            timer = new System.Timers.Timer(SEARCHING_TIME_MILLISEC);
            timer.Elapsed += Timer_Elapsed;
        }

        // This method is executed on a thread other than UI thread.
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread, so the list view appears and the search stops even if
            // nothing was found.
            FinishProgress();
            DebugLog.WriteLog("Progress Timer_Elapsed"
                    , DebugLog.LogTypeDebug);
        }

        private FoundDeviceInfoDispObj selectedDeviceInfo;
        public FoundDeviceInfoDispObj SelectedDeviceInfo
        {
            get { return selectedDeviceInfo; }
            set
            {
                if (selectedDeviceInfo != value)
                {
                    selectedDeviceInfo = value;
                    RaisePropertyChanged(() => SelectedDeviceInfo);
                    // Next is enabled exactly when an item is selected, so assigning null disables
                    // it again.
                    RTrans3Button.IsEnabled = (SelectedDeviceInfo != null);
                }
            }
        }

        /// <summary>
        /// Bound list of found devices. Search callbacks add to it through the UI dispatcher, and
        /// each change runs the handler below.
        /// </summary>
        public ObservableCollection<FoundDeviceInfoDispObj> FoundDeviceInfoDispObjCollection { get; } = new ObservableCollection<FoundDeviceInfoDispObj>();

        public SelectDeviceViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.ConnectToMachine)
        {
            // Subscribed before Initialize so that no additions are missed once a search starts.
            FoundDeviceInfoDispObjCollection.CollectionChanged += FoundDeviceInfoDispObjCollection_CollectionChanged;
            Initialize();
        }

        ~SelectDeviceViewModel()
        {
            FoundDeviceInfoDispObjCollection.CollectionChanged -= FoundDeviceInfoDispObjCollection_CollectionChanged;
        }

        /// <summary>
        /// Runs on every add or clear. Because FinishProgress also stops the search service, the
        /// first device added ends the search; callbacks already past their awaits can still add
        /// items afterward.
        /// </summary>
        private void FoundDeviceInfoDispObjCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If no item is selected, select the first item by default.
            if (SelectedDeviceInfo == null)
            {
                SelectedDeviceInfo = FoundDeviceInfoDispObjCollection.FirstOrDefault();
            }
            if (FoundDeviceInfoDispObjCollection.Count > 0)
            {
                FinishProgress();
            }
        }

        public override async Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // Leaving backwards stops the search and records the device step as Error in the
            // hardware setup log.
            searchDeviceService.Stop();

            HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.Error;

            return TransitionActionType.Normal;
        }

        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // Stops the search first so no further devices are added while the chosen one is
            // queried.
            searchDeviceService.Stop();
            
            // Subscription capability is refreshed only when the service is supported and the
            // device is on the network; USB devices keep what they already have.
            if (SetupInformationContainer.ServiceInfoManager.IsServiceSupported()
            && SelectedDeviceInfo.FoundDeviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                await SelectedDeviceInfo.FoundDeviceInfo.UpdateSubscriptionCapability();
            }
            // Picks the next view from the device's start and completion setup states before the
            // device is stored in the shared container.
            nextID = CheckNextViewID(SelectedDeviceInfo.FoundDeviceInfo);
            SetupInformationContainer.SelectedDeviceInfo = SelectedDeviceInfo.FoundDeviceInfo;
            WriteLogOfServiceStatus(SetupInformationContainer.SelectedDeviceInfo);


            SetupLogInformation.Instance.SetIsSuccessDeviceDetectLog(true);
		    // A wireless selection is logged as WirelessLan regardless of connection type.
		    // Otherwise a network connection is logged as WiredLan and anything else as USB.
		    if (SelectedInterfaceType == SearchInterfaceType.Wireless)
		    {
		        SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.WirelessLan;
		    } 
		    else if (SelectedDeviceInfo.FoundDeviceInfo.ConnectionType == ConnectionTypes.Network)
		    {
		        SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.WiredLan;
		    }
		    else
		    {
		        SetupLogInformation.Instance.SelectedInterface = SetupLogInformation.DeviceInterface.USB;
		    }
            // Logs whether the chosen device qualifies for the benefit-service setup.
            var isTargetDevice = SetupInformationContainer.ServiceInfoManager.ShouldBenefitServiceSetup(SelectedDeviceInfo.FoundDeviceInfo);
            SetupLogInformation.Instance.SetIsServiceTargetDeviceLog(isTargetDevice);


            HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.Pass;

            return TransitionActionType.Normal;
        }

        /// <summary>
        /// Writes capability flags and joined services for the chosen device to the debug log.
        /// ServicesList holds whatever FetchBPlusServiceStatusAsync managed to set, so a failed
        /// fetch shows up here as stale or empty membership.
        /// </summary>
        private void WriteLogOfServiceStatus(FoundDeviceInfo selectedDevice)
        {
            var capability = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(selectedDevice);

            DebugLog.WriteLog("\n############ Write Service Status Info Start ############\n" +
                    "ModelName: " + selectedDevice.ModelName + "\n" +
                    "SerialNumber: " + selectedDevice.SerialNumber + "\n\n" +

                    "<Availability>\n" +
                    $"B+ Supported: {capability.IsSupportedBPlus || capability.IsSupportedEuBPlus}\n" +
                    $"B1 or Ecopro Supported(old): {capability.IsSupportedEasySetup}\n" +
                    $"B1 Supported(FullWebView): {SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported()}\n" +
                    $"EcoPro Supported(FullWebView): {capability.IsSupportedEcoproBenefit}\n" +
                    "\n<Subscription>\n" +
                    $"B+ joined: {selectedDevice.ServicesList.Contains(ServiceType.Bplus)}\n" +
                    $"B1 joined: {selectedDevice.ServicesList.Contains(ServiceType.B1)}\n" +
                    $"Ecopro joined: {selectedDevice.ServicesList.Contains(ServiceType.Ecopro)}\n" +

                    "############ Write Service Status Info End ############\n"
                    , DebugLog.LogTypeDebug);
        }

        /// <summary>
        /// Order matters: the previous search is stopped before the list is cleared, so its
        /// callbacks do not refill it. A new service is then created and the progress timer started
        /// before searching. A null target means a broad search, where Network is always searched
        /// and USB is added only for WiredOrUSB.
        /// </summary>
        private async Task UpdateFoundDeviceInfoDispObjCollection(IPAddress unicastTarget = null)
        {
            searchDeviceService?.Stop();

            FoundDeviceInfoDispObjCollection.Clear();

            searchDeviceService = new SearchDeviceService();
            StartProgress();

            var modelNameList = SetupInformationContainer.SelectedProduct.Product.DeviceList;
            if (unicastTarget == null)
            {
                var connections = new List<ConnectionTypes> { ConnectionTypes.Network };
                if (SetupInformationContainer.SelectedInterfaceType == SearchInterfaceType.WiredOrUSB)
                {
                    connections.Add(ConnectionTypes.USB);
                }
                await StandardSearch(modelNameList, connections);
            }
            else
            {
                await UnicastSearch(modelNameList, unicastTarget);
            }
        }

        /// <summary>
        /// Debug-configured virtual devices are listed first, then real discovery runs with the
        /// local callback until the service's own time limit or a Stop ends it.
        /// </summary>
        private async Task StandardSearch(List<string> modelNameList, List<ConnectionTypes> connections)
        {
            foreach (var modelName in modelNameList)
            {
                var info = GetVirtualDeviceInfo(modelName);
                if (info != null)
                {
                    // Marshalled to the UI thread because the bound collection must be changed
                    // there.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        FoundDeviceInfoDispObjCollection.Add(new FoundDeviceInfoDispObj(info, false));
                    });
                }
            }

            // Invoked by the search service for each discovered device. The device is kept only if
            // its model name matches the product list (case-insensitive), its setup state passes,
            // its network interface matches the user's choice, and it is not already listed.
            async void action(FoundDeviceInfo d)
            {
                // Compares against the name without vendor prefix. A device whose model is not in
                // the product's list produces an empty result and is ignored.
                var modelName = modelNameList?.FirstOrDefault(x => string.Equals(d.ModelNameWithoutVendorName, x, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(modelName))
                {
                    await d.UpdateDeviceInitialSetupState();
                    if (!CanAddDeviceWithDeviceSetupState(d))
                    {
                        return;
                    }
                    await d.UpdateDeviceSetupGuideCapability();

                    if (d.ConnectionType == ConnectionTypes.Network)
                    {
                        var networkInterface = await new DeviceInterfaceService(d).GetNetworkInterfaceType();
                        // For example, a device reporting Wired while the user chose Wireless is
                        // dropped. USB devices skip this interface check.
                        if (!IsConditionMatch(networkInterface, SetupInformationContainer.SelectedInterfaceType))
                        {
                            return;
                        }
                    }

                    // Return If the device was found previously in list
                    if (FoundDeviceInfoDispObjCollection.Any((e) => e.FoundDeviceInfo.Equals(d)))
                    {
                        return;
                    }

                    // B+ status is fetched before display; failures are only logged, so the device
                    // is still added.
                    await FetchBPlusServiceStatusAsync(d, methodName: "StandardSearch");

                    var model = new FoundDeviceInfoDispObj(d, false);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        FoundDeviceInfoDispObjCollection.Add(model);
                    });
                }
            }

            // When the scan time is up, the device scan ends in Start() method.
            await searchDeviceService.Start(action, connections, modelNameList);
        }

        /// <summary>
        /// Returns true for Wireless with Wireless and for Wired with WiredOrUSB; any other inquiry
        /// result, including unknown types, returns false.
        /// </summary>
        private bool IsConditionMatch(DeviceInterfaceService.NetworkInterfaceTypes inquiry, SearchInterfaceType userSelected)
        {
            return (inquiry == DeviceInterfaceService.NetworkInterfaceTypes.Wireless && userSelected == SearchInterfaceType.Wireless)
                || (inquiry == DeviceInterfaceService.NetworkInterfaceTypes.Wired && userSelected == SearchInterfaceType.WiredOrUSB);
        }

        // Retrieve the machine's status over the network
        private async Task FetchBPlusServiceStatusAsync(FoundDeviceInfo device, string methodName)
        {
            // The three fields are set in order, so an exception part-way leaves the earlier
            // fields updated and the later ones untouched. The exception is logged under the
            // caller's name and not rethrown.
            try
            {
                var bplusService = new Core.BPlus.BPlusSetUpService(device, SetupInformationContainer.ServiceInfoManager.GetServiceCapability(device));
                device.ServicesList = await bplusService.GetServiceStatus();
                device.LinkStatus = await bplusService.GetLinkStatus();    // Added for B+
                device.IsBocRegistered = bplusService.CheckBocRegisterStatus();    // Added for B+
            }
            catch (Exception e)
            {
                DebugLog.WriteLog($"[{methodName}] Failed to get B+ status: " + e.Message, DebugLog.LogTypeDebug);
            }
        }

        private async Task UnicastSearch(List<string> modelNameList, IPAddress ipAddr)
        {
            // The display object is built up front from the first product model name (or an empty
            // string) and the entered address as a network device. The callback fills it with real
            // data, or the fallback below lists it as is.
            var dispObj = new FoundDeviceInfoDispObj(new FoundDeviceInfo(modelNameList?.FirstOrDefault() ?? string.Empty, null, ipAddr.ToString(), null, null, null, 0, 0, ConnectionTypes.Network, false, false), true);
            // Runs if the address answers. Rejection by setup state returns without updating or
            // adding, but the fallback may still list the pre-built object.
            async void action(FoundDeviceInfo d)
            {
                await d.UpdateDeviceInitialSetupState();
                if (!CanAddDeviceWithDeviceSetupState(d))
                {
                    return;
                }
                await d.UpdateDeviceSetupGuideCapability();

                // Update details
                await FetchBPlusServiceStatusAsync(d, methodName: "UnicastSearch");
                // Copies the queried device details into the pre-built display object and marks it
                // connected.
                dispObj?.Update(d, connected: true);

                // The fail-safe below may already have listed the same object while this callback
                // was still querying the device.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (!FoundDeviceInfoDispObjCollection.Contains(dispObj))
                    {
                        FoundDeviceInfoDispObjCollection.Add(dispObj);
                    }
                });
            }
            // Queries only the single entered address, restricted to the product's model names.
            await searchDeviceService.StartNetworkUnicast(action, new List<IPAddress> { ipAddr }, modelNameList);

            // Fail safe handling for unknown models
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Runs after the unicast query returns. If nothing was listed, for example because
                // the device did not answer or its model is unknown, the pre-built object is added
                // so the user can still proceed with that address.
                if (FoundDeviceInfoDispObjCollection.Count < 1)
                {
                    FoundDeviceInfoDispObjCollection.Add(dispObj);
                }
            });
        }

        /// <summary>
        /// Returns a debug-configured virtual device when its model name contains the target name,
        /// ignoring case. For example, a configured name "XY-100" matches the target "100". An
        /// empty UsbPort makes it a network device, otherwise a USB one. It returns null when no
        /// virtual device is configured or the name does not match, and a configuration matching
        /// several target names is added once per match.
        /// </summary>
        private FoundDeviceInfo GetVirtualDeviceInfo(string targetModelName)
        {
            VirtualDeviceInformationData virtualDevice = ApplicationService.Instance.Settings?.DebugInformation?.VirtualDeviceInformation;
            if (virtualDevice != null)
            {
                string ModelName = virtualDevice.ModelName;
                if (!string.IsNullOrEmpty(ModelName) && ModelName.IndexOf(targetModelName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ConnectionTypes connectionType = string.IsNullOrEmpty(virtualDevice.UsbPort) ? ConnectionTypes.Network : ConnectionTypes.USB;

                    FoundDeviceInfo foundDeviceInfo = new FoundDeviceInfo(
                        ModelName, virtualDevice.NodeName, virtualDevice.IPAddress, virtualDevice.SerialNumber, virtualDevice.MACAddress, virtualDevice.Location,
                        virtualDevice.VendorID, virtualDevice.ProductID, connectionType, false, false)
                    {
                        PanelTypes = PanelTypes.Undefined
                    };
                    return foundDeviceInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Created lazily on first access. On load, it clears any earlier device choice, copies the
        /// interface type chosen in earlier steps, resets the five hardware-setup step results to
        /// NoEvent, and starts a broad search.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ViewLoadedCommand
            => viewLoadedCommand ?? (viewLoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
            {
                SetupLogInformation.Instance.SetIsSuccessDeviceDetectLog(false);

                SetupInformationContainer.SelectedDeviceInfo = null;

                SelectedInterfaceType = SetupInformationContainer.SelectedInterfaceType;

                HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.NoEvent;
                HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.NoEvent;
                HWSetupLogInformation.Instance.InitialSetupGuidanceResult = HWSetupLogInformation.ResultType.NoEvent;
                HWSetupLogInformation.Instance.SelectSoftwareResult = HWSetupLogInformation.ResultType.NoEvent;
                HWSetupLogInformation.Instance.DownloadAndInstallResult = HWSetupLogInformation.ResultType.NoEvent;

                await UpdateFoundDeviceInfoDispObjCollection();
            }));
        private GalaSoft.MvvmLight.Command.RelayCommand viewLoadedCommand;

        /// <summary>
        /// Repeats the broad search; UpdateFoundDeviceInfoDispObjCollection stops any running
        /// search and clears the list first.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RetryCommand
            => retryCommand ?? (retryCommand = new GalaSoft.MvvmLight.Command.RelayCommand(async () => {
                await UpdateFoundDeviceInfoDispObjCollection(unicastTarget: null);
            }));
        private GalaSoft.MvvmLight.Command.RelayCommand retryCommand;

        /// <summary>
        /// Passes this view model as the listener, so the typed address arrives in
        /// InputIPAddressCompleted and a cancel arrives in InputIPAddressCanceled.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand InputIPAddressCommand
            => inputIPAddressCommand ?? (inputIPAddressCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => {
                InputIPAddressDialogService dialogService = new InputIPAddressDialogService();
                dialogService.Show(this);
            }));
        private GalaSoft.MvvmLight.Command.RelayCommand inputIPAddressCommand;

        public RelayCommand LaunchWlanWizCommand
            => launchWlanWizCommand ?? (launchWlanWizCommand = new RelayCommand(() =>
            {
                CallWlanSetupWizard();
            }));
        private RelayCommand launchWlanWizCommand;

        /// <summary>
        /// Reruns the wireless LAN setup wizard when its control service is already in the
        /// container. Otherwise it logs the download and opens the download dialog, whose
        /// ProgressCompleted stores the service so the next launch reruns it directly.
        /// </summary>
        private void CallWlanSetupWizard()
        {
            //***** Invoke based on the preliminary conditions
            if (WlanSetupWizardAlredyDownloads())
            {
                SetupInformationContainer.WlanWizardControlService.ReExecute();
            }
            else
            {
                SetupLogInformation.Instance.SetIsDownloadedWlanWizardLog(true);
                WlanSetupWizardDownloadDialogService downloadService = new WlanSetupWizardDownloadDialogService();
                downloadService.Show(this, SetupInformationContainer);
            }
        }

        /// <summary>
        /// The presence of a control service in the container is the only sign checked.
        /// </summary>
        private bool WlanSetupWizardAlredyDownloads()
        {
            return SetupInformationContainer.WlanWizardControlService != null;
        }

        /// <summary>
        /// Network devices, and USB devices with bridge support, are rejected when either the start
        /// or completion setup state is Undefined or ConnectionFailed; every other combination is
        /// accepted. USB devices without bridge support are always accepted.
        /// </summary>
        private bool CanAddDeviceWithDeviceSetupState(FoundDeviceInfo info)
        {
            //***** Skipping the check for B+
            if (info.ConnectionType != ConnectionTypes.USB || info.IsBridgeSupported)// Added for B+
            {
                switch (info.DeviceSetupStartState)
                {
                    case DeviceInitialSetupState.Undefined:
                    case DeviceInitialSetupState.ConnectionFailed:
                        return false;
                    case DeviceInitialSetupState.Completed:
                    case DeviceInitialSetupState.NotSupported:     
                    default:
                        switch (info.DeviceSetupCompState)
                        {
                            case DeviceInitialSetupState.Undefined:
                            case DeviceInitialSetupState.ConnectionFailed:
                                return false;
                            case DeviceInitialSetupState.Completed:
                            case DeviceInitialSetupState.NotSupported:
                            default:
                                return true;
                        }
                }
            }
            //***** Skipping the check for B+
            return true;
        }

        /// <summary>
        /// NotSupported in either state, or both Completed, leads to SelectSoftwareView. Start
        /// Completed with completion NotCompleted leads to InitialSetupGuidanceView, and both
        /// NotCompleted leads to SetAdminPasswordView. Anything else, for example start
        /// NotCompleted with completion Completed, falls back to SelectSoftwareView.
        /// </summary>
        private SubViewID CheckNextViewID(FoundDeviceInfo info)
        {
            SubViewID viewID;
            if (info.DeviceSetupStartState == DeviceInitialSetupState.NotSupported || info.DeviceSetupCompState == DeviceInitialSetupState.NotSupported)
            {
                //***** To support B+, skipping the check of "isSponsorProduct & OpenWayInstallFinished & DeviceInitialSetupState.Completed".
                viewID = SubViewID.SelectSoftwareView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.Completed && info.DeviceSetupCompState == DeviceInitialSetupState.Completed)
            {
                viewID = SubViewID.SelectSoftwareView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.Completed && info.DeviceSetupCompState == DeviceInitialSetupState.NotCompleted)
            {
                viewID = SubViewID.InitialSetupGuidanceView;
            }
            else if (info.DeviceSetupStartState == DeviceInitialSetupState.NotCompleted && info.DeviceSetupCompState == DeviceInitialSetupState.NotCompleted)
            {
                viewID = SubViewID.SetAdminPasswordView;
            }
            else
            {
                viewID = SubViewID.SelectSoftwareView;
            }
            return viewID;
        }

        private void StartProgress()
        {
            // Shows the progress state and arms the one-minute timer that ends it.
            DeviceSearchState = DeviceSearchStateType.Progress;
            timer.Start();
        }

        /// <summary>
        /// Can be reached from the timer thread, from the collection handler, or from the UI. It
        /// shows the list, stops any running search, and stops the timer only if it is still
        /// running.
        /// </summary>
        private void FinishProgress()
        {
            DeviceSearchState = DeviceSearchStateType.ListView;

            searchDeviceService?.Stop();

            if (timer.Enabled)
            {
                timer.Stop();
            } 
        }

        // NOTE: This method could be called from other than UI thread.
        private void DisableMouseState()
        {
            // Disables Back and Next, then sets the wait cursor on the UI thread; the value
            // returned by Invoke is not used.
            RTrans3Button.IsEnabled = false;
            RTrans2Button.IsEnabled = false;
            Dispatcher uiDispatcher = Application.Current.Dispatcher;

            // If on UI thread, calling Dispatcher.Invoke would result in code executing inline
            if (uiDispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                // From another thread, Invoke blocks until the cursor has been set on the UI
                // thread.
                Cursor result = uiDispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Wait;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        // NOTE: This method could be called from other than UI thread.
        private void EnableMouseState()
        {
            // Re-enables Back and Next regardless of the current selection, then restores the
            // arrow cursor on the UI thread the same way as DisableMouseState.
            RTrans3Button.IsEnabled = true;
            RTrans2Button.IsEnabled = true;
            Dispatcher uiDispatcher = Application.Current.Dispatcher;

            // If on UI thread, calling Dispatcher.Invoke would result in code executing inline
            if (uiDispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                Cursor result = uiDispatcher.Invoke(() =>
                {
                    var cursor = Cursors.Arrow;
                    Mouse.OverrideCursor = cursor;
                    return cursor;
                });
            }
        }

        /// <summary>
        /// Closes the dialog, then runs a unicast search for the typed address, replacing the
        /// current list.
        /// </summary>
        public async Task InputIPAddressCompleted(InputIPAddressDialogService dialogService, IPAddress ipAddr)
        {
            dialogService.Dismiss();
            await UpdateFoundDeviceInfoDispObjCollection(ipAddr);
        }

        public void InputIPAddressCanceled(InputIPAddressDialogService dialogService)
        {
            dialogService.Dismiss();
        }

        /// <summary>
        /// Storing the downloaded control service makes later wizard launches rerun it instead of
        /// downloading again.
        /// </summary>
        public void ProgressCompleted(WlanSetupWizardDownloadDialogService dialogService, Core.PackageControl.WlanWizardControlBaseService wlanControlService)
        {
            dialogService.Dismiss();
            SetupInformationContainer.WlanWizardControlService = wlanControlService;
        }

        /// <summary>
        /// Only closes the dialog; nothing is stored, so the next launch opens the download dialog
        /// again.
        /// </summary>
        public void ProgressErrorOccured(WlanSetupWizardDownloadDialogService dialogService)
        {
            dialogService.Dismiss();
        }

        /// <summary>
        /// Cancelling leaves the container unchanged, just like an error.
        /// </summary>
        public void ProgressCanceled(WlanSetupWizardDownloadDialogService dialogService)
        {
            dialogService.Dismiss();
        }
    }
}
