/*
 * Guides the user through connecting the machine over a wired or USB link, between the selection
 * views around it. Back leads to interface selection when the download list offers a WLAN wizard
 * package URL, and to model selection otherwise. Next always leads to device selection. Both
 * button handlers record the guidance result in the HW setup log, and Next also sets the shared
 * interface type to WiredOrUSB.
 */
using EasySetup.App.ViewModel.DispObj;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class ConnectGuidanceViewModel : NavigationLayoutViewModelBase
    {
        public override SubViewID ViewID
        {
            get { return SubViewID.ConnectGuidanceView; }
        }

        public override SubViewID NextViewID
        {
            get { return SubViewID.SelectDeviceView; }
        }

        public override SubViewID BackViewID
        {
            get 
            {
                // Evaluated on every read, so the answer follows whatever download list the
                // container holds at that moment.
                if (IsWiFiSupportModel())
                    return SubViewID.SelectInterfaceView;
                else
                    return SubViewID.SelectModelView;
            }
        }

        public override string ViewTitleName
        {
            get { return Properties.Resources.CONNECT_DEVICE_VIEW_TITLE; }
            // The setter ignores values, so the title always comes from the resource string.
            protected set { }
        }

        public override bool IsWindowCloseEnabled
        {
            get { return true; }
            protected set { }
        }



        #region "Button Property"
        public override TransitionButtonDispObj RTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// Back on RTrans2 and Next on RTrans3 are the only buttons given a type and true flags.
        /// </summary>
        public override TransitionButtonDispObj RTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Back, true, true);

        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, true);

        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj LTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public ConnectGuidanceViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.ConnectToMachine)
        {
        }

        #region Transition Command Delegate

        /// <summary>
        /// Neither handler awaits anything, so both run synchronously and return an already
        /// completed task holding Normal.
        /// </summary>
        public override async Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // Going back logs the guidance result as Error before the normal transition.
            EasySetup.Core.Log.HWSetupLogInformation.Instance.ConnectGuidanceResult = EasySetup.Core.Log.HWSetupLogInformation.ResultType.Error;
            return TransitionActionType.Normal;
        }

        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            EasySetup.Core.Log.HWSetupLogInformation.Instance.ConnectGuidanceResult = EasySetup.Core.Log.HWSetupLogInformation.ResultType.Pass;

            // Fixes the search interface to WiredOrUSB before moving on to device selection.
            SetupInformationContainer.SelectedInterfaceType = SearchInterfaceType.WiredOrUSB;
            return TransitionActionType.Normal;
        }
        #endregion


        /// <summary>
        /// Check if this Model support WiFi or not.
        /// </summary>
        private bool IsWiFiSupportModel()
        {
            // WiFi counts as supported when either the WLAN wizard package or the ODM package has
            // a non-empty default-language URL. A null download list, package or language info
            // yields a null URL, which counts as empty. For example, an empty main URL with an ODM
            // URL set returns true, while both missing returns false.
            if (string.IsNullOrEmpty(SetupInformationContainer.DownloadListRequestResult?
                .GetWlanWizPackageInfo()?
                .GetDefaultFileLanguageInfo()?.URL) &&
                string.IsNullOrEmpty(SetupInformationContainer.DownloadListRequestResult?
                .GetWlanWizOdmPackageInfo()?
                .GetDefaultFileLanguageInfo()?.URL))
            {
                return false;
            }

            return true;
        }

    }
}
