/*
 * Runs the redirect page that closes out device setup. When the view loads, it builds a
 * ZaldenoSetupService for the selected device, marks setup as completed in the service log and
 * starts the page-display timers of both logs. It then opens the redirect page once by itself.
 * OpenRedirectPage turns the service's result into the step status, and the user can reopen the
 * page through OpenRedirectPageCommand. Pressing Next stops the timers, records the result and
 * writes both logs before the move to SetupCompleteView.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SSS;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class RedirectViewModel : NavigationLayoutViewModelBase
    {
        /// <summary>
        /// Of the five transition buttons, only RTrans3 gets a defined type (Next) with both flags
        /// true; the other four are Undefined with both flags false.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        public override TransitionButtonDispObj RTrans2Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        public override TransitionButtonDispObj RTrans3Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, true);

        public override TransitionButtonDispObj LTrans1Button { get; } =
                new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        public override TransitionButtonDispObj LTrans2Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        /// <summary>
        /// Created in ViewLoadedCommand and used by OpenRedirectPage, so the manual reopen command
        /// depends on the view having loaded first.
        /// </summary>
        private ZaldenoSetupService zaldenoSetupService;

        private string serviceIconUrl;

        private RelayCommand viewLoadedCommand;
        private RelayCommand openRedirectPageCommand;

        public override SubViewID ViewID => SubViewID.RedirectView;

        public override SubViewID NextViewID => SubViewID.SetupCompleteView;

        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// The setter is empty, so assignments are discarded and the title always comes from the
        /// resource string.
        /// </summary>
        public override string ViewTitleName { get => Properties.Resources.REDIRECT_PAGE_VIEW_TITLE; protected set {} }

        public string ServiceIconUrl
        {
            get => serviceIconUrl;
            set
            {
                if (serviceIconUrl != value)
                {
                    serviceIconUrl = value;
                    RaisePropertyChanged(() => ServiceIconUrl);
                }
            }
        }
        
        public override bool IsWindowCloseEnabled { get => false; protected set {} }

        /// <summary>
        /// Runs on load: marks setup completed, starts both page-display timers, then opens the
        /// page once without user action; the timers are stopped again in WriteLogWithExit when
        /// Next is pressed.
        /// </summary>
        public RelayCommand ViewLoadedCommand => viewLoadedCommand ??= new RelayCommand(async () =>
        {
            var deviceInfo = this.SetupInformationContainer.SelectedDeviceInfo;
            var capabilityInfo = this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            ServiceIconUrl = capabilityInfo.IconUrl;
            this.zaldenoSetupService = new ZaldenoSetupService(deviceInfo, capabilityInfo);

            ServiceSetupLogInformation.Instance.SetupCompleted = true;
            ServiceSetupLogInformation.Instance.RedirectPageDisplayTime.StartTimeMeasure();
            BplusServiceSetupLogInformation.Instance.RedirectPageDisplayTime.StartTimeMeasure();
            await OpenRedirectPage();
        });

        /// <summary>
        /// The manual-open event is recorded only after the open call has returned.
        /// </summary>
        public RelayCommand OpenRedirectPageCommand => openRedirectPageCommand ??= new RelayCommand(async () =>
        {
            await OpenRedirectPage();
            ServiceSetupLogInformation.Instance.ManualOpenRedirectPage = ServiceSetupLogInformation.EventPattern.Occurred;
        });

        public RedirectViewModel(SetupInformationContainer container, NavigationStepID stepID) : base(container,stepID)
        {
        }

        /// <summary>
        /// Next always records Passed and writes both logs before allowing the normal transition to
        /// SetupCompleteView.
        /// </summary>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand() 
        {
            await WriteLogWithExit(ServiceSetupLogInformation.ResultType.Passed);

            return TransitionActionType.Normal;
        }

        private async Task OpenRedirectPage()
        {
            var langID = this.SetupInformationContainer.SelectedLangID;
            var country = EnvironmentService.GetEnvironmentInfo().CountryCode;

            // The returned flag decides the step status: true marks the step Completed, false
            // marks it Failed.
            var isLogControlled = await this.zaldenoSetupService.OpenRedirectPage(country, langID);

            ChangeStepStatus(isLogControlled ? StepStatus.Completed : StepStatus.Failed);
        }

        private async Task WriteLogWithExit(ServiceSetupLogInformation.ResultType type)
        {
            ServiceSetupLogInformation.Instance.RedirectPageDisplayTime.StopTimeMeasure();
            BplusServiceSetupLogInformation.Instance.RedirectPageDisplayTime.StopTimeMeasure();

            // If the user never reopened the page, NoOpportunity is turned into NotOccurred; an
            // Occurred value set by OpenRedirectPageCommand is kept as is.
            if (ServiceSetupLogInformation.Instance.ManualOpenRedirectPage == ServiceSetupLogInformation.EventPattern.NoOpportunity)
            {
                ServiceSetupLogInformation.Instance.ManualOpenRedirectPage = ServiceSetupLogInformation.EventPattern.NotOccurred;
            }

            ServiceSetupLogInformation.Instance.ZaldenoLoginResult = type;
            // Only Passed maps to Passed in the second log; every other result type is recorded
            // there as NoEvent.
            BplusServiceSetupLogInformation.Instance.RedirectPageResult = type == ServiceSetupLogInformation.ResultType.Passed ?
                    BplusServiceSetupLogInformation.ResultType.Passed : BplusServiceSetupLogInformation.ResultType.NoEvent;

            await ServiceSetupLogInformation.Instance.WriteServiceLog(SetupInformationContainer.SelectedDeviceInfo);

            // If SelectedProduct is null, the product name is passed as an empty string.
            await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(this.SetupInformationContainer.SelectedDeviceInfo,
                            this.SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);

        }
    }
}
