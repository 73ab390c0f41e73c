using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.BPlus;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SSS;
using EasySetup.Core.SupportWebSite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasySetup.App
{
    /// <summary>
    /// The setup state that MainViewModel creates once and every page shares; each page reads the
    /// choices of the pages before it from here.
    /// </summary>
    public class SetupInformationContainer
    {
        public AppLangID SelectedLangID { get; set; }
        public bool SendInformationAgreed { get; set; }
        public ProductInfo ProductInfo { get; set; }
        public bool SpecifyProductFound { get; set; }
        public ProductExpand SelectedProduct { get; set; }
        public DeviceIconDispObj DeviceIconDispObj { get; } = new DeviceIconDispObj();
        public DownloadListRequestResult DownloadListRequestResult { get; set; }
        public WlanWizardControlBaseService WlanWizardControlService { get; set; }
        public ServiceCapabilityManager ServiceInfoManager { get; } = new ServiceCapabilityManager();
        public string zaldeNoToken { get; set; }
        public bool ShouldShowOnlineStep { get; set; }
        public bool ShouldShowCreateAccountStepAfterAccountCreated { get; set; }
        public bool ShouldShowServiceOfferStepAfterEnrolled { get; set; }
        public bool ShouldSkipBPSS { get; set; }
        public bool isInSupplyBenefitFlow { get; set; }

        /// <summary>
        /// One entry per step, so that a page's ChangeStepStatus finds its step; each starts as
        /// Completed, the status shown once the wizard is past that step.
        /// </summary>
        public List<NavigationItemDispObj> NavigationTempItemDisps { get; } = Enum.GetValues(typeof(NavigationStepID)).Cast<NavigationStepID>()
            .Where(id => id != NavigationStepID.Undefined)
            .Select(id => new NavigationItemDispObj(id, NavigationStepID.SetupCompleted, StepStatus.Completed)).ToList();

        public SearchInterfaceType SelectedInterfaceType { get; set; }
        public FoundDeviceInfo SelectedDeviceInfo { get; set; }
        public string AdminPassword { get; set; }
        public string DownloadDestinationDirectoryPath { get; set; }
        public InstallType InstallType { get; set; }
        public PackageControlContainer PackageControlContainer { get; set; }
        public Data.FullPackageModelInfo FullPackageModelInfo { get; set; }
        public BpssApiResult BpssApiResult { get; set; }
    }
}
