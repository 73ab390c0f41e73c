/*
 * Runs the wizard step that links the selected device to a service account, shows its progress and
 * picks the next view. When the view loads, a setup service checks whether the link already
 * exists; if it does, the step is skipped, otherwise LinkBocZaldeno starts and its callbacks move
 * ViewState through password check, on-device confirmation, registration and account linking. The
 * ViewState setter is the central state machine: each state change starts or stops timers and
 * writes result fields on two shared log singletons, and the current linkStep decides which phase
 * those results go to. Errors open a retry or a failure dialog. Cancelling, giving up or finishing
 * sets nextViewID and raises TransitionWithoutUserOperationEvent.
 */
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using EasySetup.Core.SSS;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// View model for the link step; it also receives dialog button presses through
    /// IMessageDialogServiceListener, because it passes itself to every dialogService.Show call.
    /// </summary>
    class BOCBOLLinkViewModel : NavigationLayoutViewModelBase, IMessageDialogServiceListener
    {
        /// <summary>
        /// One dialog service serves this view's cancel, retry and failure dialogs, so showing a
        /// new dialog is preceded by Dismiss in the error paths.
        /// </summary>
        private MessageDialogService dialogService = new MessageDialogService();
        /// <summary>
        /// Created again on each view load with the selected device and its capability; every
        /// check, link and abort call goes through this instance.
        /// </summary>
        private ZaldenoSetupService zaldenoSetupService;
        /// <summary>
        /// True when this view runs under the ServiceOffer navigation step; NextViewID and
        /// GetNextViewIDOnLinkFailed use it to choose service-offer variants and end views.
        /// </summary>
        private bool isEuBplus;
        /// <summary>
        /// Set from outside this class; it selects the API call view instead of the redirect view
        /// on success, and the benefit views on failure.
        /// </summary>
        internal bool isBPlusFlow;
        /// <summary>
        /// Target returned through NextViewID; it stays SetupCompleteView until success, cancel or
        /// failure sets it.
        /// </summary>
        private SubViewID nextViewID = SubViewID.SetupCompleteView;
        private FoundDeviceInfo deviceInfo;
        /// <summary>
        /// These two flags make the first display of each phase log as Display and later ones as
        /// Retry; ViewLoadedCommand resets both to true.
        /// </summary>
        private bool firstTryBocApproval = true;
        private bool firstTryBocRegistration = true;
        private ServiceCapability capability;
        /// <summary>
        /// Set when the user confirms cancellation; link callbacks that arrive afterwards are
        /// ignored, and a retry is not started.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// Tracks which log phase is active (before or during approval, during registration, or
        /// finished), and SetResultLog, SetBplusResultLog and the error path route their writes by
        /// it.
        /// </summary>
        private LinkBocStep linkStep;
        private ViewStateType viewState;
        private AuthorizationPatternType AuthorizationPattern { get; set; }
        private string userConfirmingImagePath;
        private string userConfirmingGuidanceMessage;
        private string linkBocZaldenoImagePath;
        private ObservableCollection<Status> linkStatusList = new ObservableCollection<Status>();
        private LinkStatus statusResult;
        private RelayCommand viewLoadedCommand;

        /// <summary>
        /// The optional step ID defaults to Subscription and is passed to the base class.
        /// </summary>
        public BOCBOLLinkViewModel(SetupInformationContainer container, NavigationStepID stepID = NavigationStepID.Subscription) : base(container, stepID)
        {
            // Read after the base constructor has run, so the navigation panel already reflects
            // the step ID it was given.
            isEuBplus = (NavigationPanelDispObj.StepID == NavigationStepID.ServiceOffer);
        }

        public override SubViewID ViewID { get { return SubViewID.BOCBOLLinkView; } }
        /// <summary>
        /// Remaps the stored target for the service-offer flow; for example, a stored
        /// BpssApiCallView with isEuBplus true yields BpssApiCallViewForServiceOffer, while any
        /// other target is returned unchanged.
        /// </summary>
        public override SubViewID NextViewID
        {
            get
            {
                if (nextViewID == SubViewID.BpssApiCallView && isEuBplus)
                    return SubViewID.BpssApiCallViewForServiceOffer;
                else if (nextViewID == SubViewID.RedirectView && isEuBplus)
                    return SubViewID.RedirectViewForServiceOffer;
                else
                    return nextViewID;
            }
        }

        /// <summary>
        /// Undefined means this view offers no way back.
        /// </summary>
        public override SubViewID BackViewID { get { return SubViewID.Undefined; } }

        /// <summary>
        /// The title is derived from ViewState on every read; the ViewState setter raises a change
        /// for ViewTitleName so the bound title follows.
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                switch (ViewState)
                {
                    case ViewStateType.CheckLinkBocZaldeno:
                    case ViewStateType.PasswordConfirming:
                        return Properties.Resources.CHECK_BOC_ZALDENO_LINK_VIEW_TITLE;
                    case ViewStateType.WaitUserConfirming:
                        return Properties.Resources.AUTH_MACHINE_VIEW_TITLE;
                    case ViewStateType.RegisteringBoc:
                    case ViewStateType.LinkingAccount:
                        return Properties.Resources.BOC_ZALDENO_ACTIVATING_TITLE;
                    case ViewStateType.ErrorOccurred:
                        return Properties.Resources.FAILED_CHECK_BOC_ZALDENO_LINK_VIEW_TITLE;
                    default:
                        return Properties.Resources.AUTH_MACHINE_VIEW_TITLE;
                }
            }
            // Writes are ignored because the title is always computed.
            protected set { }
        }

        /// <summary>
        /// Changing the state also drives logging and timing, so assignments must go through this
        /// property rather than the field.
        /// </summary>
        public ViewStateType ViewState
        {
            get { return viewState; }
            set
            {
                // Setting the same value again does nothing, so no timer is restarted and no
                // result is written twice.
                if (viewState != value)
                {
                    // Entering the password check already counts as the approval phase for
                    // logging.
                    if (value == ViewStateType.PasswordConfirming)
                        linkStep = LinkBocStep.DuringApproval;

                    // Leaving the password check decides whether approval could be skipped: going
                    // on to on-device confirmation marks the skip as failed, while going straight
                    // to registration or linking marks it as passed.
                    if (viewState == ViewStateType.PasswordConfirming)
                    {
                        if (value == ViewStateType.WaitUserConfirming)
                        {
                            ServiceSetupLogInformation.Instance.BocApprovalSkipResult
                                = ServiceSetupLogInformation.ResultType.Failed;
                        }
                        else if (value == ViewStateType.RegisteringBoc ||
                                 value == ViewStateType.LinkingAccount)
                        {
                            // Approval was not shown; the extended log records it as done before,
                            // and SetBplusResultLog will not overwrite that value later because of
                            // its AlreadyDoneBefore guard.
                            ServiceSetupLogInformation.Instance.BocApprovalDisplay
                                = ServiceSetupLogInformation.DisplayType.Skip;
                            ServiceSetupLogInformation.Instance.BocApprovalSkipResult
                                = ServiceSetupLogInformation.ResultType.Passed;
                            BplusServiceSetupLogInformation.Instance.BocApprovalResult
                                = BplusServiceSetupLogInformation.ResultType.AlreadyDoneBefore;

                            // linkStep is still DuringApproval here, so these calls write the
                            // approval results and not the link results.
                            SetResultLog(ServiceSetupLogInformation.ResultType.Passed);
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.AlreadyDoneBefore);
                        }
                    }
                    // Entering on-device confirmation logs whether this is the first showing or a
                    // retry and starts both approval timers.
                    if (value == ViewStateType.WaitUserConfirming)
                    {
                        linkStep = LinkBocStep.DuringApproval;
                        SetApprovalDisplayLog();
                        ServiceSetupLogInformation.Instance.BocApprovalTime.StartTimeMeasure();
                        BplusServiceSetupLogInformation.Instance.BocApprovalDisplayTime.StartTimeMeasure();
                    }
                    // Leaving on-device confirmation passes approval unless the new state is an
                    // error; both approval timers stop in either case, so a failed attempt is also
                    // timed.
                    if (viewState == ViewStateType.WaitUserConfirming)
                    {
                        if (value != ViewStateType.ErrorOccurred)
                        {
                            SetResultLog(ServiceSetupLogInformation.ResultType.Passed);
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.Passed);
                        }
                        ServiceSetupLogInformation.Instance.BocApprovalTime.StopTimeMeasure();
                        BplusServiceSetupLogInformation.Instance.BocApprovalDisplayTime.StopTimeMeasure();
                    }
                    // Registration and linking share one phase: the phase starts only when
                    // entering it from outside, so moving from RegisteringBoc to LinkingAccount
                    // does not log a second display or restart the registration timer.
                    if (value == ViewStateType.RegisteringBoc ||
                        value == ViewStateType.LinkingAccount)
                    {
                        bool fromApproval = (viewState == ViewStateType.RegisteringBoc || viewState == ViewStateType.LinkingAccount);
                        if (!fromApproval)
                        {
                            linkStep = LinkBocStep.DuringLinkBoc;
                            SetRegistrationDisplayLog();
                            ServiceSetupLogInformation.Instance.BocRegistrationTime.StartTimeMeasure();
                        }
                    }
                    // The extended log times registration and linking separately, unlike the
                    // single BocRegistrationTime above.
                    if (value == ViewStateType.RegisteringBoc)
                        BplusServiceSetupLogInformation.Instance.BocRegistrationDisplayTime.StartTimeMeasure();

                    // While this runs, ViewState still returns the old RegisteringBoc value, so
                    // SetBplusResultLog writes BocRegistrationResult: Passed on a normal move and
                    // NoEvent when the new state is ErrorOccurred.
                    if (viewState == ViewStateType.RegisteringBoc)
                    {
                        if (value != ViewStateType.ErrorOccurred)
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.Passed);
                        else
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);

                        BplusServiceSetupLogInformation.Instance.BocRegistrationDisplayTime.StopTimeMeasure();
                    }

                    // The linking display timer starts on entry to LinkingAccount, whether the
                    // previous state was registration or something else.
                    if (value == ViewStateType.LinkingAccount)
                        BplusServiceSetupLogInformation.Instance.BocZaldenoLinkDisplayTime.StartTimeMeasure();

                    // Same as above for the linking phase. Because viewState is not yet updated,
                    // BocZaldenoLinkResult is written.
                    if (viewState == ViewStateType.LinkingAccount)
                    {
                        // An error ends linking with NoEvent and not with Failed in the extended
                        // log; the failure itself is recorded through the error flags and the
                        // error log.
                        if (value != ViewStateType.ErrorOccurred)
                        {
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.Passed);
                        }
                        else
                        {
                            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);
                        }

                        BplusServiceSetupLogInformation.Instance.BocZaldenoLinkDisplayTime.StopTimeMeasure();
                    }

                    // Leaving the registration/linking phase for any state outside it, including
                    // errors and the retry reset to CheckLinkBocZaldeno, stops the combined
                    // registration timer.
                    if (value != ViewStateType.RegisteringBoc &&
                        value != ViewStateType.LinkingAccount)
                    {
                        bool toApproval = (viewState == ViewStateType.RegisteringBoc || viewState == ViewStateType.LinkingAccount);
                        if (toApproval)
                            ServiceSetupLogInformation.Instance.BocRegistrationTime.StopTimeMeasure();
                    }
                    // The field is updated only after all the logging above, which depends on
                    // reading the old state.
                    viewState = value;
                    RaisePropertyChanged(() => ViewState);
                    RaisePropertyChanged(() => ViewTitleName);
                    // LinkStep is notified here because the branches above assign the linkStep
                    // field directly, which does not raise its own change.
                    RaisePropertyChanged(() => LinkStep);
                }
            }
        }

        /// <summary>
        /// Raised to make the host move to NextViewID with no button press: when the link already
        /// exists, after success, and after a failure or retry dialog has been closed.
        /// </summary>
        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        /// <summary>
        /// Only the right-hand third button, registration cancel, is created visible and enabled;
        /// the retry and undefined buttons are created hidden.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; }
        = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj RTrans2Button { get; }
        = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Retry, false, false);

        public override TransitionButtonDispObj RTrans3Button { get; }
        = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.ServiceRegistrationCancel, true, true);

        public override TransitionButtonDispObj LTrans1Button { get; }
        = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj LTrans2Button { get; }
        = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        /// <summary>
        /// Asks for confirmation; Normal lets the host move on to NextViewID, and Suspend keeps the
        /// user on this view.
        /// </summary>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            bool shouldSetupCancel = false;
            var dialogTitle = Properties.Resources.CANCEL_REGISTRATION_SERVICE_TITLE;
            var dialogMessage = Properties.Resources.CANCEL_REGISTRATION_SERVICE_MESSAGE;

            // Pressing Yes only sets a local flag, which is read after Show returns;
            // MessageDialogButtonSelected dismisses the dialog and then runs this action.
            var yesButton = new MessageDialogButton()
            {
                Title = Properties.Resources.YES_FUNCTION,
                PressedAction = () =>
                {
                    shouldSetupCancel = true;
                }
            };
            var cancelButton = new MessageDialogButton()
            {
                Title = Properties.Resources.NO_FUNCTION
            };
            var dialogButtonList = new List<MessageDialogButton>() { yesButton, cancelButton };

            // The decision below depends on the button action having run by the time Show returns.
            dialogService.Show(this,
                               MessageDialogType.Information,
                               dialogTitle,
                               dialogMessage,
                               dialogButtonList);
            if (shouldSetupCancel)
            {
                // Set before the abort so that callbacks still queued from the running link see it
                // and do nothing.
                isCanceled = true;
                await zaldenoSetupService.AbortLinkBocZaldeno();
                // Timers for the current phase are stopped here because the ViewState setter,
                // which normally stops them, is not called on this path.
                if (linkStep == LinkBocStep.DuringApproval)
                {
                    ServiceSetupLogInformation.Instance.BocApprovalTime.StopTimeMeasure();
                    BplusServiceSetupLogInformation.Instance.BocApprovalDisplayTime.StopTimeMeasure();
                }
                else if (linkStep == LinkBocStep.DuringLinkBoc)
                {
                    if (viewState == ViewStateType.RegisteringBoc)
                    {
                        BplusServiceSetupLogInformation.Instance.BocRegistrationDisplayTime.StopTimeMeasure();
                    }
                    else
                    {
                        BplusServiceSetupLogInformation.Instance.BocZaldenoLinkDisplayTime.StopTimeMeasure();
                    }
                    ServiceSetupLogInformation.Instance.BocRegistrationTime.StopTimeMeasure();
                }

                // A user cancel counts as Failed in the service log and as NoEvent in the extended
                // log, written to whichever phase linkStep names.
                SetResultLog(ServiceSetupLogInformation.ResultType.Failed);
                SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);

                // On a cancel the default end view is SetupCompleteView; GetNextViewIDOnLinkFailed
                // may replace it for the benefit or service-offer flows.
                var currentViewID = SubViewID.SetupCompleteView;
                // Logs are written before the next view is chosen and Normal is returned, so the
                // results are on record before the view changes.
                await WriteLogWithExit();
                nextViewID = GetNextViewIDOnLinkFailed(currentViewID);
                return TransitionActionType.Normal;
            }
            else
            {
                // Choosing No only records that the cancel dialog was closed, tagged on the
                // approval or the registration display according to the phase.
                if (linkStep == LinkBocStep.BeforeApproval ||
                    linkStep == LinkBocStep.DuringApproval)
                {
                    ServiceSetupLogInformation.Instance.BocApprovalDisplay
                        = ServiceSetupLogInformation.DisplayType.CancelClose;
                }
                else if (linkStep == LinkBocStep.DuringLinkBoc)
                {
                    ServiceSetupLogInformation.Instance.BocRegistrationDisplay
                        = ServiceSetupLogInformation.DisplayType.CancelClose;
                }
            }
            return TransitionActionType.Suspend;
        }

        /// <summary>
        /// Created on first access and kept, so every view load reuses the same command; each run
        /// resets the progress list, the state and the retry and cancel flags before a new link
        /// attempt.
        /// </summary>
        public RelayCommand ViewLoadedCommand => viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () =>
        {
            // The four entries map to step numbers 0 to 3 used by SetStepStatus and
            // ActionOnGotLinkBocZaldenoResult.
            LinkStatusList = new ObservableCollection<Status>() {
                new Status(Properties.Resources.BOC_ZALDENO_ACTIVATING_GUIDANCE_STEP_MESSAGE1),
                new Status(Properties.Resources.BOC_ZALDENO_ACTIVATING_GUIDANCE_STEP_MESSAGE2),
                new Status(Properties.Resources.BOC_ZALDENO_ACTIVATING_GUIDANCE_STEP_MESSAGE3),
                new Status(Properties.Resources.BOC_ZALDENO_ACTIVATING_GUIDANCE_STEP_MESSAGE4)};
            ViewState = ViewStateType.CheckLinkBocZaldeno;
            isCanceled = false;

            firstTryBocApproval = true;
            firstTryBocRegistration = true;

            // The device, its capability and a new setup service are taken fresh on each load, so
            // a different device selection is used on the next run.
            deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            capability = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            zaldenoSetupService = new ZaldenoSetupService(deviceInfo, capability);

            // If the device is already linked, both logs record registration as skipped and the
            // view moves on at once with no user action.
            if (await zaldenoSetupService.CheckBocZaldenoLink())
            {
                ServiceSetupLogInformation.Instance.BocRegistrationSkipped();
                BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                // The success target depends on the flow; NextViewID may remap it further for the
                // service-offer flow.
                nextViewID = isBPlusFlow ? SubViewID.BpssApiCallView : SubViewID.RedirectView;
                TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
            }
            else
            {
                // The confirmation guidance must be set before linking starts so the on-device
                // confirmation screen has content when that state arrives.
                SetUserConfirmingImageAndGuidance(deviceInfo);
                await LinkBocZaldeno();
            }
        }));

        /// <summary>
        /// Closing the window is always disabled here; writes are ignored.
        /// </summary>
        public override bool IsWindowCloseEnabled { get { return false; } protected set { } }

        /// <summary>
        /// Closes the dialog first and then runs the pressed button's action, so an action that
        /// opens another dialog is not dismissed by this call; buttons with no action just close.
        /// </summary>
        public void MessageDialogButtonSelected(MessageDialogService dialogService, MessageDialogButton button)
        {
            dialogService.Dismiss();
            button.PressedAction?.Invoke();
        }

        /// <summary>
        /// Rows of description and content shown beside the confirmation image; replaced as a whole
        /// by SetUserConfirmingImageAndGuidance.
        /// </summary>
        public List<UserConfirmingTable> UserConfirmingTableData
        {
            get { return userConfirmingTableData; }
            set
            {
                if (userConfirmingTableData != value)
                {
                    userConfirmingTableData = value;
                    RaisePropertyChanged(() => UserConfirmingTableData);
                }
            }
        }
        private List<UserConfirmingTable> userConfirmingTableData = new List<UserConfirmingTable>();

        public string UserConfirmingImagePath
        {
            get { return userConfirmingImagePath; }
            set
            {
                if (userConfirmingImagePath != value)
                {
                    userConfirmingImagePath = value;
                    RaisePropertyChanged(() => UserConfirmingImagePath);
                }
            }
        }
        public string UserConfirmingGuidanceMessage
        {
            get { return userConfirmingGuidanceMessage; }
            set
            {
                if (userConfirmingGuidanceMessage != value)
                {
                    userConfirmingGuidanceMessage = value;
                    RaisePropertyChanged(() => UserConfirmingGuidanceMessage);
                }
            }
        }
        /// <summary>
        /// Reads always return the fixed packed resource image; the setter only updates the backing
        /// field and raises a change.
        /// </summary>
        public string LinkBocZaldenoImagePath
        {
            get
            {
                return "pack://application:,,,/Resource/Image/ServiceSetup/machine_authentication_led_single_button.png";
            }
            set
            {
                if (linkBocZaldenoImagePath != value)
                {
                    linkBocZaldenoImagePath = value;
                    RaisePropertyChanged(() => LinkBocZaldenoImagePath);
                }
            }
        }
        public ObservableCollection<Status> LinkStatusList
        {
            get { return linkStatusList; }
            set
            {
                if (linkStatusList != value)
                {
                    linkStatusList = value;
                    RaisePropertyChanged(() => LinkStatusList);
                }
            }
        }
        public LinkStatus StatusResult
        {
            get { return statusResult; }
            set
            {
                if (statusResult != value)
                {
                    statusResult = value;
                    RaisePropertyChanged(() => StatusResult);
                }
            }
        }
        /// <summary>
        /// The setter raises a change, but most code in this class writes the field directly and
        /// relies on the ViewState setter to notify.
        /// </summary>
        public LinkBocStep LinkStep
        {
            get { return linkStep; }
            set
            {
                if (linkStep != value)
                {
                    linkStep = value;
                    RaisePropertyChanged(() => LinkStep);
                }
            }
        }

        /// <summary>
        /// Picks how the user must confirm on the device: the device table is consulted first, and
        /// the panel type is used only when the table returns Undefined.
        /// </summary>
        private void SetUserConfirmingImageAndGuidance(FoundDeviceInfo deviceInfo)
        {
            // For example, a device missing from the table with an LED panel gets Led_color_mono,
            // and one with a non-LED panel gets TP.
            var authPanelType = BocZaldenoLinkDeviceTableData.GetZaldenoAuthPanelType(deviceInfo);
            if (authPanelType != AuthorizationPatternType.Undefined)
            {
                AuthorizationPattern = authPanelType;
            }
            else
            {
                // For any other panel type, AuthorizationPattern keeps whatever value it held
                // before.
                switch (deviceInfo.PanelTypes)
                {
                    case PanelTypes.LED:
                        AuthorizationPattern = AuthorizationPatternType.Led_color_mono;
                        break;
                    case PanelTypes.NOTLED:
                        AuthorizationPattern = AuthorizationPatternType.TP;
                        break;
                }
            }

            // If the pattern matches none of the cases below, the guidance and image are set to
            // empty strings and the table rows keep their previous value.
            String str = String.Empty;
            String imagePath = String.Empty;
            // Each pattern sets the guidance text, an animated image and two table rows; the
            // second row is the same for every LED pattern, and only TP uses its own panel rows.
            switch (AuthorizationPattern)
            {
                case AuthorizationPatternType.TP:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_PANEL;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_tp.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_PANEL_TABLE1, Properties.Resources.YES_FUNCTION),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_PANEL_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_PANEL_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.Cursol_1_8:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_LED_18CUR;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_1.8_lcd.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_18CUR_TABLE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.Line_1:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_LED_LINE;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_common_line.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_LINEL_TABLE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.ELL_ELLe_OneLine:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_LED_ELLELLE1LINE;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_1line.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_ELLELLE1LINE_TABLE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.Led_color_mono:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_COLER_MONO;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_led_color_mono_button.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_COLER_MONO_TBALE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.Led_color_only:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_LED_COLER_ONLY;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_led_color_button.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_COLER_ONLY_TABLE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
                case AuthorizationPatternType.Led_wifi_only:
                    str = Properties.Resources.AUTH_MACHINE_MESSAGE_LED_WIFI_ONLY;
                    imagePath = "pack://application:,,,/Resource/Gif/machine_authentication_led_wifi_button.gif";
                    UserConfirmingTableData = new List<UserConfirmingTable>()
                    {
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE1, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_WIFI_ONLY_TABLE2),
                        new UserConfirmingTable(Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE3, Properties.Resources.AUTH_MACHINE_MESSAGE_LED_TABLE4)
                    };
                    break;
            }
            // Assigned through the properties so the bound view is notified.
            UserConfirmingGuidanceMessage = str;
            UserConfirmingImagePath = imagePath;
        }

        /// <summary>
        /// Starts or restarts a link run; the setup service reports progress through the callback,
        /// and each report is handled on the UI thread.
        /// </summary>
        private async Task LinkBocZaldeno()
        {
            var country = SetupInformationContainer.SelectedLangID;
            var countryCode = EnvironmentService.GetEnvironmentInfo().CountryCode;
            ViewState = ViewStateType.CheckLinkBocZaldeno;
            // Set directly so that an error before any state report is logged as an approval
            // error.
            linkStep = LinkBocStep.BeforeApproval;
            // The admin password is passed along; the callback may run several times, once per
            // reported state or error.
            await zaldenoSetupService.LinkBocZaldeno((result) =>
            {
                // Callbacks are marshalled onto the UI thread because they change bound properties
                // and show dialogs.
                DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                {
                    // After a confirmed cancel, late reports are dropped entirely: no state
                    // change, no log and no dialog.
                    if (!isCanceled)
                    {
                        // A successful report maps the device state onto ViewState, which in turn
                        // starts and stops the timers and writes the phase results.
                        if (result.error == LinkBocZaldenoError.None)
                        {
                            // States not listed here leave ViewState as it is. They still reach
                            // ActionOnGotLinkBocZaldenoResult below to update the progress list.
                            switch (result.state)
                            {
                                case LinkBocZaldenoState.PasswordConfirming:
                                    ViewState = ViewStateType.PasswordConfirming;
                                    break;
                                case LinkBocZaldenoState.UserConfirming:
                                    ViewState = ViewStateType.WaitUserConfirming;
                                    break;
                                case LinkBocZaldenoState.RegisteringBoc:
                                    ViewState = ViewStateType.RegisteringBoc;
                                    break;
                                case LinkBocZaldenoState.LinkingAccount:
                                    ViewState = ViewStateType.LinkingAccount;
                                    break;
                            }
                        }
                        else
                        {
                            // Setting ErrorOccurred first lets the ViewState setter close the
                            // current phase's timers and results before the error flags are set.
                            ViewState = ViewStateType.ErrorOccurred;
                            ChangeStepStatus(StepStatus.Failed);
                            // The error is charged to approval or to linking by the phase reached,
                            // so an error before registration began counts against approval.
                            if (linkStep == LinkBocStep.BeforeApproval ||
                                linkStep == LinkBocStep.DuringApproval)
                            {
                                ServiceSetupLogInformation.Instance.HasErrorBocApproval
                                    = ServiceSetupLogInformation.EventPattern.Occurred;
                            }
                            else if (linkStep == LinkBocStep.DuringLinkBoc)
                            {
                                ServiceSetupLogInformation.Instance.HasErrorBocLink
                                    = ServiceSetupLogInformation.EventPattern.Occurred;
                            }
                            await ServiceSetupLogInformation.Instance.WriteErrorLog(result.errorCode, SetupInformationContainer.SelectedDeviceInfo);
                        }

                        // Save to log file of result
                        DebugLog.WriteLog("LinkBocZaldenoState : " + result.state.ToString(), DebugLog.LogTypeTrace);

                        // This is async void and is not awaited, so its progress update runs first
                        // and the possible wait in ActionWithLinkFinished overlaps the call below.
                        ActionOnGotLinkBocZaldenoResult(result.state, result.error);
                        // Called for every report: with no error it matches no case and only
                        // dismisses an open dialog; otherwise it shows the retry or failure dialog
                        // for that error.
                        await ShowErrorDialog(result.error);
                    }
                });
            }, SetupInformationContainer.AdminPassword);
        }

        /// <summary>
        /// Runs when the device reports Finishing with no error and confirms the link by polling;
        /// success moves on, and a timeout ends in the failure dialog.
        /// </summary>
        private async Task ActionWithLinkFinished()
        {
            dialogService?.Dismiss();
            // CompleteLinkBoc routes later result writes to the linking results and stops
            // WriteLogWithExit from writing the service log.
            linkStep = LinkBocStep.CompleteLinkBoc;

            // Check Link boc status
            int count = 0;
            var alreadyLinked = false;
            // Checks up to 10 times and waits 5 seconds after each negative check, so a link that
            // never appears costs about 50 seconds of waiting before failing.
            while (count < 10)
            {
                alreadyLinked = await zaldenoSetupService.CheckBocZaldenoLink();
                if (alreadyLinked)
                {
                    break;
                }
                count++;
                await Task.Delay(TimeSpan.FromSeconds(5));
            }

            // The success result is written with linkStep CompleteLinkBoc, so both logs record it
            // as the link result.
            if (alreadyLinked)
            {
                // Step 3 is the last progress entry; marking it Completed makes every entry
                // Completed and sets StatusResult to Completed.
                SetStepStatus(3, LinkStatus.Completed);

                SetResultLog(ServiceSetupLogInformation.ResultType.Passed);
                SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.Passed);

                nextViewID = isBPlusFlow ? SubViewID.BpssApiCallView : SubViewID.RedirectView;
                TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
            }
            else
            {
                // Written before ViewState changes, so the extended log gets NoEvent and
                // ErrorOccurred is reached with the state already closed.
                SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);

                // Step 3 is marked Failed and a fixed error code is logged before the failure
                // dialog is shown.
                ViewState = ViewStateType.ErrorOccurred;
                SetStepStatus(3, LinkStatus.Failed);
                // ShowFailedDialog also aborts the link, writes the failure results and moves to
                // the end view.
                await ServiceSetupLogInformation.Instance.WriteErrorLog("ES0402-00000000",
                                                                        SetupInformationContainer.SelectedDeviceInfo);
                await ShowFailedDialog(Properties.Resources.error_bs0200_00000000_title,
                                       Properties.Resources.error_bs0200_00000000_message);
            }
        }

        /// <summary>
        /// Maps a link error to a dialog: errors the user can act on get a retry dialog, and
        /// connection or generic errors get a final failure dialog.
        /// </summary>
        private async Task ShowErrorDialog(LinkBocZaldenoError error)
        {
            // Any dialog still open is closed first, so each report shows at most one dialog.
            dialogService?.Dismiss();

            Action action = null;
            // Proxy, DNS and clock errors can be fixed in the device's admin settings, so for them
            // an action that opens the device's admin page is prepared before the dialog is shown.
            if (error == LinkBocZaldenoError.BocRegistError_Proxy ||
                error == LinkBocZaldenoError.BocRegistError_DNS ||
                error == LinkBocZaldenoError.BocRegistError_Clock)
            {
                action = await GetOpenEwsAction(error);
            }

            // Errors not listed here, including None, show no dialog.
            switch (error)
            {
                case LinkBocZaldenoError.FailedPasswordAuthorization:
                    await ShowRetryDialog(Properties.Resources.error_bs0102_00000001_title,
                                          Properties.Resources.error_bs0102_00000001_message);
                    break;
                // A refused confirmation gets a message matching how the user was asked to confirm
                // on the device; an unknown pattern falls back to the generic authorization
                // message.
                case LinkBocZaldenoError.AuthorizationError_Refuse:
                    {
                        switch (AuthorizationPattern)
                        {
                            case AuthorizationPatternType.Led_color_mono:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_colormono);
                                break;
                            case AuthorizationPatternType.TP:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_tp);
                                break;
                            case AuthorizationPatternType.Cursol_1_8:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_18cur);
                                break;
                            case AuthorizationPatternType.Line_1:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_line);
                                break;
                            case AuthorizationPatternType.Led_color_only:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_coloronly);
                                break;
                            case AuthorizationPatternType.Led_wifi_only:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_wifionly);
                                break;
                            case AuthorizationPatternType.ELL_ELLe_OneLine:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_00000003_title,
                                                      Properties.Resources.error_bs0102_00000003_message_ellelle1Line);
                                break;
                            default:
                                await ShowRetryDialog(Properties.Resources.error_bs0102_title,
                                                      Properties.Resources.error_bs0102_message);
                                break;
                        }
                    }
                    break;
                case LinkBocZaldenoError.AuthorizationError_Others:
                    await ShowRetryDialog(Properties.Resources.error_bs0102_title,
                                          Properties.Resources.error_bs0102_message);
                    break;
                // Only these three cases pass the admin page action, which adds an extra admin
                // settings button to the retry dialog.
                case LinkBocZaldenoError.BocRegistError_Proxy:
                    await ShowRetryDialog(Properties.Resources.error_bs01_machine_title,
                                          Properties.Resources.error_bs01_machine_proxy_message,
                                          action);
                    break;
                case LinkBocZaldenoError.BocRegistError_DNS:
                    await ShowRetryDialog(Properties.Resources.error_bs01_machine_title,
                                          Properties.Resources.error_bs01_machine_dns_message,
                                          action);
                    break;
                case LinkBocZaldenoError.BocRegistError_Clock:
                    await ShowRetryDialog(Properties.Resources.error_bs01_machine_title,
                                          Properties.Resources.error_bs01_machine_clock_message,
                                          action);
                    break;
                case LinkBocZaldenoError.BocRegistError_Others:
                    await ShowRetryDialog(Properties.Resources.error_bs01_machine_title,
                                          Properties.Resources.error_bs01_machine_other_message);
                    break;
                // Server and device connection errors and other generic errors give no retry:
                // ShowFailedDialog aborts and leaves the step.
                case LinkBocZaldenoError.GenericError_ServerConnection:
                    await ShowFailedDialog(Properties.Resources.error_bs0109_00000000_title,
                                           Properties.Resources.error_bs0109_00000000_message);
                    break;
                case LinkBocZaldenoError.AuthorizationError_DeviceBusy:
                    await ShowRetryDialog(Properties.Resources.error_bs0101_title,
                                          Properties.Resources.error_bs0101_message);
                    break;
                case LinkBocZaldenoError.GenericError_DeviceConnection:
                    await ShowFailedDialog(Properties.Resources.error_bs0201_00000010_title,
                                           Properties.Resources.error_bs0201_00000010_message);
                    break;
                case LinkBocZaldenoError.GenericError_Others:
                    await ShowFailedDialog(Properties.Resources.error_bs0200_00000000_title,
                                           Properties.Resources.error_bs0200_00000000_message);
                    break;
            }
        }

        /// <summary>
        /// Shows a warning with Retry and Cancel and acts on the choice after Show returns: a retry
        /// restarts the link, and anything else ends the step.
        /// </summary>
        private async Task ShowRetryDialog(string title,
                                          string message,
                                          Action action = null)
        {
            // Set only by the Retry button's action; closing the dialog any other way leaves it
            // false.
            bool shouldRetry = false;
            var retryButton = new MessageDialogButton()
            {
                Title = Properties.Resources.RETRY_FUNCTION,
                PressedAction = () =>
                {
                    shouldRetry = true;
                }
            };
            var cancelButton = new MessageDialogButton()
            {
                Title = Properties.Resources.CANCEL_FUNCTION
            };
            var dialogButtons = new List<MessageDialogButton>() { retryButton, cancelButton };
            // With an action, the longer Show overload adds the admin settings button that runs
            // it; the other arguments only fill the overload's parameters.
            if (action != null)
            {
                dialogService.Show(this,
                                   MessageDialogType.Warning,
                                   title,
                                   message,
                                   dialogButtons,
                                   false,
                                   "",
                                   null,
                                   true,
                                   Properties.Resources.ADMIN_SETTING_FUNCTION,
                                   action);
            }
            else
            {
                dialogService.Show(this,
                                   MessageDialogType.Warning,
                                   title,
                                   message,
                                   dialogButtons);
            }

            // A retry is refused if the user has cancelled meanwhile, so the else branch then
            // writes logs and transitions.
            if (shouldRetry && !isCanceled)
            {
                // Resetting to CheckLinkBocZaldeno closes the open phase's timers before the
                // running link is aborted and a new run starts; the first-try flags are already
                // false, so the next displays log as Retry.
                ViewState = ViewStateType.CheckLinkBocZaldeno;
                await zaldenoSetupService.AbortLinkBocZaldeno();
                await LinkBocZaldeno();
            }
            else
            {
                // Giving up after an error is logged as NoEvent in both logs, unlike a user cancel
                // or a final failure, which log Failed.
                SetResultLog(ServiceSetupLogInformation.ResultType.NoEvent);
                SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);

                // The default end view here is BenefitView, in contrast to SetupCompleteView for a
                // cancel or a final failure.
                var currentViewID = SubViewID.BenefitView;
                await WriteLogWithExit();
                nextViewID = GetNextViewIDOnLinkFailed(currentViewID);
                TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
            }
        }

        /// <summary>
        /// Chooses where to go after the link did not complete. For example, in the B+ flow with
        /// benefit setup needed and supply benefit supported, the result is SupplyBenefitView;
        /// outside B+, the supply benefit and service-offer flows, the given view is returned
        /// unchanged.
        /// </summary>
        private SubViewID GetNextViewIDOnLinkFailed(SubViewID initViewID)
        {
            SubViewID nextID = initViewID;
            // In the B+ flow the given view is always replaced, so the caller's default only
            // matters for the other flows.
            if (isBPlusFlow)
            {
                if (SetupInformationContainer.ServiceInfoManager.ShouldBenefitServiceSetup(deviceInfo))
                {
                    if (SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported())
                    {
                        nextID = SubViewID.SupplyBenefitView;
                    }
                    else
                    {
                        nextID = SubViewID.BenefitView;
                    }
                }
                else
                {
                    nextID = SubViewID.SetupCompleteView;
                }
            }
            else if (SetupInformationContainer.isInSupplyBenefitFlow || isEuBplus)
            {
                // Both of these flows end at the completion view whatever default the caller
                // passed.
                nextID = SubViewID.SetupCompleteView;
            }
            return nextID;
        }

        /// <summary>
        /// Shows a final warning with only OK; after it closes, the link is aborted, failure is
        /// logged and the view moves on with no user action.
        /// </summary>
        private async Task ShowFailedDialog(string title,
                                          string message)
        {
            var okButton = new MessageDialogButton()
            {
                Title = Properties.Resources.OK_FUNCTION
            };
            var okButtons = new List<MessageDialogButton>()
            {
                okButton
            };

            dialogService.Show(this,
                               MessageDialogType.Warning,
                               title,
                               message,
                               okButtons);

            // The abort runs after the dialog has closed, so a run still in progress is stopped
            // before leaving the step.
            await zaldenoSetupService.AbortLinkBocZaldeno();

            SetResultLog(ServiceSetupLogInformation.ResultType.Failed);
            SetBplusResultLog(BplusServiceSetupLogInformation.ResultType.NoEvent);

            // Same default end view as a user cancel; GetNextViewIDOnLinkFailed may still replace
            // it.
            var currentViewID = SubViewID.SetupCompleteView;
            await WriteLogWithExit();
            nextViewID = GetNextViewIDOnLinkFailed(currentViewID);
            TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
        }

        /// <summary>
        /// Looks up the device's network interface type now, so the returned action can open the
        /// admin page later without waiting.
        /// </summary>
        private async Task<Action> GetOpenEwsAction(LinkBocZaldenoError error)
        {
            FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;
            var type = await new DeviceInterfaceService(deviceInfo).GetNetworkInterfaceType();
            var interfaceType = type;
            var service = new OpenEwsService(deviceInfo);
            // The action captures the error and interface type, so the admin page opened matches
            // the error shown in the dialog.
            return () =>
            {
                service.OpenAdminPage(error, interfaceType);
            };
        }

        /// <summary>
        /// Routes a service-log result by phase: before or during approval it goes to the approval
        /// result, and during or after linking to the registration result; no other phase exists in
        /// LinkBocStep.
        /// </summary>
        private void SetResultLog(ServiceSetupLogInformation.ResultType type)
        {
            if (linkStep == LinkBocStep.BeforeApproval ||
                linkStep == LinkBocStep.DuringApproval)
            {
                SetApprovalLog(type);
            }
            else if (linkStep == LinkBocStep.DuringLinkBoc ||
                     linkStep == LinkBocStep.CompleteLinkBoc)
            {
                SetLinkLog(type);
            }
        }

        /// <summary>
        /// Routes an extended-log result by phase; during linking, the current ViewState chooses
        /// between the registration and link results, and in any other state nothing is written.
        /// </summary>
        private void SetBplusResultLog(BplusServiceSetupLogInformation.ResultType type)
        {
            if (linkStep == LinkBocStep.BeforeApproval ||
                linkStep == LinkBocStep.DuringApproval)
            {
                // An approval marked AlreadyDoneBefore, set when the password check skipped
                // approval, is kept and never overwritten.
                if (BplusServiceSetupLogInformation.Instance.BocApprovalResult
                    != BplusServiceSetupLogInformation.ResultType.AlreadyDoneBefore)
                {
                    BplusServiceSetupLogInformation.Instance.BocApprovalResult = type;
                }
            }
            else if (linkStep == LinkBocStep.DuringLinkBoc)
            {
                // Called from inside the ViewState setter, ViewState still returns the state being
                // left, so the result lands on the phase that just ended.
                if (ViewState == ViewStateType.LinkingAccount)
                    BplusServiceSetupLogInformation.Instance.BocZaldenoLinkResult = type;
                if (ViewState == ViewStateType.RegisteringBoc)
                    BplusServiceSetupLogInformation.Instance.BocRegistrationResult = type;
            }
            else if (linkStep == LinkBocStep.CompleteLinkBoc)
            {
                // After Finishing, only the link result is written.
                BplusServiceSetupLogInformation.Instance.BocZaldenoLinkResult = type;
            }
        }

        /// <summary>
        /// Sets the approval result and makes the error flag explicit: an Occurred flag set by an
        /// earlier error is kept, and anything else becomes NotOccurred.
        /// </summary>
        private void SetApprovalLog(ServiceSetupLogInformation.ResultType type)
        {
            // For example, after a failed attempt and a successful retry, the flag stays Occurred
            // while the result becomes Passed.
            if (ServiceSetupLogInformation.Instance.HasErrorBocApproval
                != ServiceSetupLogInformation.EventPattern.Occurred)
            {
                ServiceSetupLogInformation.Instance.HasErrorBocApproval
                    = ServiceSetupLogInformation.EventPattern.NotOccurred;
            }
            ServiceSetupLogInformation.Instance.BocApprovalResult = type;
        }

        /// <summary>
        /// Same rule as SetApprovalLog, applied to the link error flag and the registration result.
        /// </summary>
        private void SetLinkLog(ServiceSetupLogInformation.ResultType type)
        {
            if (ServiceSetupLogInformation.Instance.HasErrorBocLink
                != ServiceSetupLogInformation.EventPattern.Occurred)
            {
                ServiceSetupLogInformation.Instance.HasErrorBocLink
                    = ServiceSetupLogInformation.EventPattern.NotOccurred;
            }
            ServiceSetupLogInformation.Instance.BocRegistrationResult = type;
        }

        /// <summary>
        /// Flushes both logs before leaving the step; the extended log also receives the selected
        /// product's name, or an empty string when none is available.
        /// </summary>
        private async Task WriteLogWithExit()
        {
            // After Finishing, the service log is not written here.
            if (linkStep != LinkBocStep.CompleteLinkBoc)
            {
                await ServiceSetupLogInformation.Instance.WriteServiceLog(SetupInformationContainer.SelectedDeviceInfo);
            }

            await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(SetupInformationContainer.SelectedDeviceInfo, SetupInformationContainer?.SelectedProduct?.Product?.Name ?? string.Empty);
        }

        /// <summary>
        /// The first display since the view loaded logs as Display and each later one as Retry.
        /// </summary>
        private void SetApprovalDisplayLog()
        {
            if (firstTryBocApproval)
            {
                ServiceSetupLogInformation.Instance.BocApprovalDisplay = ServiceSetupLogInformation.DisplayType.Display;
                firstTryBocApproval = false;
            }
            else
            {
                ServiceSetupLogInformation.Instance.BocApprovalDisplay = ServiceSetupLogInformation.DisplayType.Retry;
            }
        }

        /// <summary>
        /// Same rule as SetApprovalDisplayLog, for the registration phase.
        /// </summary>
        private void SetRegistrationDisplayLog()
        {
            if (firstTryBocRegistration)
            {
                ServiceSetupLogInformation.Instance.BocRegistrationDisplay = ServiceSetupLogInformation.DisplayType.Display;
                firstTryBocRegistration = false;
            }
            else
            {
                ServiceSetupLogInformation.Instance.BocRegistrationDisplay = ServiceSetupLogInformation.DisplayType.Retry;
            }
        }

        /// <summary>
        /// Updates the progress list only during the registration/linking phase, and starts the
        /// final confirmation once Finishing arrives without error.
        /// </summary>
        private async void ActionOnGotLinkBocZaldenoResult(LinkBocZaldenoState linkBocZaldenoState, LinkBocZaldenoError error)
        {
            if (linkStep == LinkBocStep.DuringLinkBoc)
            {
                // With no error the reached step shows as Processing; with an error it shows as
                // Failed.
                LinkStatus currentStatus = error == LinkBocZaldenoError.None ? LinkStatus.Processing : LinkStatus.Failed;
                // States other than the three below leave the step at 0, so an error before
                // registration marks the first entry Failed.
                var stepNumber = 0;
                switch (linkBocZaldenoState)
                {
                    case LinkBocZaldenoState.RegisteringBoc:
                        stepNumber = 1;
                        break;
                    case LinkBocZaldenoState.LinkingAccount:
                        stepNumber = 2;
                        break;
                    case LinkBocZaldenoState.Finishing:
                        stepNumber = 3;
                        break;
                }
                SetStepStatus(stepNumber, currentStatus);

                // Finishing is acted on only when there is no error and no cancel; the polling in
                // ActionWithLinkFinished then decides the outcome.
                if (linkBocZaldenoState == LinkBocZaldenoState.Finishing
                    && !isCanceled
                    && error == LinkBocZaldenoError.None)
                {
                    await ActionWithLinkFinished();
                }
            }
        }

        /// <summary>
        /// Rebuilds the progress list with new Status objects and replaces it as a whole, so the
        /// bound list is notified through LinkStatusList.
        /// </summary>
        private void SetStepStatus(int stepNumber, LinkStatus status)
        {
            var statusList = new ObservableCollection<Status>();
            // Entries before the step are Completed, the step gets the given status, and entries
            // after it are None; for example, 4 entries with step 1 Processing give Completed,
            // Processing, None, None.
            for (int i = 0; i < linkStatusList.Count; i++)
            {
                var symbol = LinkStatus.None;
                if (i < stepNumber)
                {
                    symbol = LinkStatus.Completed;
                }
                else if (i == stepNumber)
                {
                    symbol = status;
                }
                else
                {
                    symbol = LinkStatus.None;
                }
                // IsLastStep compares references with the old list's last entry, so only the final
                // entry is marked.
                statusList.Add(new Status(linkStatusList[i].Text)
                {
                    Symbol = symbol,
                    IsOnStep = (i == stepNumber),
                    IsLastStep = ReferenceEquals(linkStatusList[i], linkStatusList.Last())
                });
            }
            // The new list must be in place before the summary below, which reads LinkStatusList.
            LinkStatusList = statusList;

            // Despite its name, this counts entries that are neither Completed nor Failed.
            var lastIndex = LinkStatusList.Where(d => d.IsDone is false)?.Count() ?? 0;
            // For example, Completed, Processing, None, None gives a count of 3 with no Failed, so
            // Processing; all four Completed give a count of 0, so Completed; any Failed entry
            // with unfinished ones gives Failed.
            StatusResult = lastIndex > 0
                ? (LinkStatusList.ToList().FindLastIndex(x => x.Symbol == LinkStatus.Failed) > -1
                    ? LinkStatus.Failed
                    : LinkStatus.Processing)
                : LinkStatus.Completed;
        }

        /// <summary>
        /// One progress entry as shown in the view; only this class's code sets its symbol and step
        /// flags.
        /// </summary>
        public class Status
        {
            public LinkStatus Symbol { get; internal set; }
            public string Text { get; private set; }
            /// <summary>
            /// Failed counts as done, so a failed step is not counted as pending by SetStepStatus.
            /// </summary>
            public bool IsDone { get { return Symbol == LinkStatus.Completed || Symbol == LinkStatus.Failed; } }
            public bool IsOnStep { get; internal set; } = false;
            public bool IsLastStep { get; internal set; } = false;

            public Status(string text)
            {
                Text = text;
            }
        }
        /// <summary>
        /// Symbol for one progress entry and the overall summary in StatusResult.
        /// </summary>
        public enum LinkStatus
        {
            None,
            Processing,
            Completed,
            Failed,
        }
        /// <summary>
        /// Ordered phases for logging; result writes are routed by this value, not by ViewState.
        /// </summary>
        public enum LinkBocStep
        {
            BeforeApproval,
            DuringApproval,
            DuringLinkBoc,
            CompleteLinkBoc,
        }
        /// <summary>
        /// Screen states bound to the view; the ViewState setter ties timers and results to moves
        /// between them.
        /// </summary>
        public enum ViewStateType
        {
            CheckLinkBocZaldeno,
            PasswordConfirming,
            WaitUserConfirming,
            RegisteringBoc,
            LinkingAccount,
            ErrorOccurred,
            FailedUserConfirming,
            FailedRegisteringBoc,
            FailedLinkingAccount
        }

        /// <summary>
        /// One row of confirmation guidance: a description paired with its content text.
        /// </summary>
        public class UserConfirmingTable
        {
            public UserConfirmingTable(string description,
                                       string content)
            {
                Description = description;
                Content = content;
            }
            public string Description { get; set; }
            public string Content { get; set; }
        }
    }
}
