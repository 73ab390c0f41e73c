/*
 * Drives the account login step of service setup. When the view loads, an existing account token
 * skips the login. Without a token, the view logs the page display, starts its timer and opens the
 * login page with a callback. That callback re-checks the token and, on the UI thread, logs the
 * result and sets AlreadySignIn. The AlreadySignIn setter fires the automatic Next transition to
 * BOCBOLLinkView. The cancel button asks for confirmation through a message dialog. On yes, it
 * cancels the login, points NextViewID at SetupCompleteView and writes the logs. The shared
 * isCanceled flag keeps later login callbacks from moving the view on.
 */
using EasySetup.App.Model;
using EasySetup.App.Presentation;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SSS;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class ZALDENOLoginViewModel : NavigationLayoutViewModelBase, IMessageDialogServiceListener
    {
        public override TransitionButtonDispObj RTrans1Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        public override TransitionButtonDispObj RTrans2Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        /// <summary>
        /// RTrans3 is the only defined button here, and it is the registration cancel button
        /// handled by OnRTrans3ButtonClickCommand.
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.ServiceRegistrationCancel,
                    true, true);

        public override TransitionButtonDispObj LTrans1Button { get; } =
                new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        public override TransitionButtonDispObj LTrans2Button { get; } =
            new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false,false);

        private ZaldenoSetupService zaldenoSetupService;
        private MessageDialogService dialogService;

        /// <summary>
        /// Set when the user confirms cancel; both the login callback and the AlreadySignIn setter
        /// check it, so sign-in results arriving after a cancel have no effect.
        /// </summary>
        private bool isCanceled;

        private bool alreadySignIn;

        private RelayCommand viewLoadedCommand;
        private RelayCommand signInCommand;

        public override SubViewID ViewID => SubViewID.ZALDENOLoginView;

        public override SubViewID NextViewID => nextViewID;

        public override SubViewID BackViewID => SubViewID.Undefined;

        /// <summary>
        /// Starts as BOCBOLLinkView; the cancel path switches it to SetupCompleteView, and a
        /// detected sign-in sets it back.
        /// </summary>
        private SubViewID nextViewID = SubViewID.BOCBOLLinkView;

        public bool AlreadySignIn
        {
            get => alreadySignIn;
            set
            {
                // Only a real change is handled, and the nested check transitions only when the
                // new value differs from isCanceled: true with isCanceled false raises the
                // automatic Next, while the reset to false in ViewLoadedCommand, with isCanceled
                // already false, does nothing.
                if (alreadySignIn != value)
                {
                    alreadySignIn = value;

                    //Deadlock prevention processing
                    if (alreadySignIn != isCanceled)
                    {
                        // The first open window is brought forward, and switching Topmost on then
                        // off lifts it above other windows without leaving it pinned on top.
                        var window = Application.Current.Windows.OfType<Window>().FirstOrDefault();
                        if (window != null)
                        {
                            window.Activate();
                            window.Topmost = true;
                            window.Topmost = false;
                        }

                        nextViewID = SubViewID.BOCBOLLinkView;
                       // Asks the navigation host to move on as if Next were pressed, going to the
                       // BOCBOLLinkView set just above.
                       TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                    }
                }
            }
        }

        public override string ViewTitleName { get => Properties.Resources.ZALDENO_LOGIN_VIEW_TITLE; protected set {} }

        public override bool IsWindowCloseEnabled { get => false; protected set {} }

        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        public RelayCommand ViewLoadedCommand => viewLoadedCommand ??= new RelayCommand(async () =>
        {
            // Both flags are reset before the token check, so loading the view again starts from a
            // clean state.
            isCanceled = false;
            AlreadySignIn = false;

            var deviceInfo = this.SetupInformationContainer.SelectedDeviceInfo;
            var capabilityInfo = this.SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            this.zaldenoSetupService = new ZaldenoSetupService(deviceInfo, capabilityInfo);

            // The meaning of the flag passed here comes from ZaldenoSetupService. The login callback
            // passes false instead.
            bool alreadySignIn = await this.zaldenoSetupService.CheckExistAccountToken(true);

            if (alreadySignIn)
            {
                // A token already exists, so the login page is skipped. Its timer is never
                // started, and ZaldenoLoginResult is not set by this path.
                ServiceSetupLogInformation.Instance.ZaldenoLoginSkipped();
                BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(true);
                AlreadySignIn = alreadySignIn;
                return;
            }

            // With no token, the page display is logged and its timer started before the login
            // page opens; WriteLogWithExit stops that timer.
            ServiceSetupLogInformation.Instance.ZaldenoLoginDisplay = ServiceSetupLogInformation.DisplayType.Display;
            ServiceSetupLogInformation.Instance.ZaldenoLoginTime.StartTimeMeasure();
            OpenLoginPage();
        });

        /// <summary>
        /// Manual retry: records the manual open, then either finishes with Passed if a token now
        /// exists or opens the login page again; the log is updated before AlreadySignIn fires the
        /// transition.
        /// </summary>
        public RelayCommand SignInCommand => signInCommand ??= new RelayCommand(async () =>
        {
            ServiceSetupLogInformation.Instance.ManualOpenLoginPage = ServiceSetupLogInformation.EventPattern.Occurred;
            bool isAlreadySignIn = await this.zaldenoSetupService.CheckExistAccountToken(true);
            if (isAlreadySignIn)
            {
                await WriteLogWithExit(ServiceSetupLogInformation.ResultType.Passed);
                AlreadySignIn = isAlreadySignIn;
            }
            else
            {
                OpenLoginPage();
            }
        });

        /// <summary>
        /// The step ID is fixed to Subscription for this view.
        /// </summary>
        public ZALDENOLoginViewModel(SetupInformationContainer container) : base(container, NavigationStepID.Subscription) { }

        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            var shouldSetupCancel = false;
            dialogService ??= new MessageDialogService();
            var title = Properties.Resources.CANCEL_REGISTRATION_SERVICE_TITLE;
            var message = Properties.Resources.CANCEL_REGISTRATION_SERVICE_MESSAGE;
            var yesButton = new MessageDialogButton
            {
                Title = Properties.Resources.YES_FUNCTION,
                PressedAction = () => { shouldSetupCancel = true; }
            };
            var noButton = new MessageDialogButton
            {
                Title = Properties.Resources.NO_FUNCTION
            };

            var buttons = new List<MessageDialogButton> { yesButton, noButton };
            // shouldSetupCancel is set only by the yes button's PressedAction, which
            // MessageDialogButtonSelected runs, and it is read right after Show returns.
            dialogService.Show(this, MessageDialogType.Information, title, message, buttons);
            if (shouldSetupCancel)
            {
                // Set first, so from here on the login callback and the AlreadySignIn setter both
                // see the cancel.
                isCanceled = true;

                //Processing to cancel authentication
                this.zaldenoSetupService.CancelLogin();

                nextViewID = SubViewID.SetupCompleteView;
                await WriteLogWithExit(ServiceSetupLogInformation.ResultType.NoEvent);
            }
            else
            {
                // Choosing no keeps the user on this view: the display is logged as CancelClose
                // and Suspend is returned instead of Normal.
                ServiceSetupLogInformation.Instance.ZaldenoLoginDisplay = ServiceSetupLogInformation.DisplayType.CancelClose;
                return TransitionActionType.Suspend;
            }

            return TransitionActionType.Normal;
        }

        private void OpenLoginPage()
        {
            var langID = this.SetupInformationContainer.SelectedLangID;
            var country = EnvironmentService.GetEnvironmentInfo().CountryCode;
            var redirectHtml = RedirectHtmlService.GetOAuthRedirectHtml();

            // The callback does nothing once cancelled and re-checks the token with false. On
            // success it switches to the UI thread to log Passed, close any cancel dialog still
            // open and set AlreadySignIn, which moves on to the next view.
            zaldenoSetupService.OpenZaldenoLoginPage(
                async state =>
                {
                    if (isCanceled == false)
                    {
                        bool tokenExists = await this.zaldenoSetupService.CheckExistAccountToken(false);

                        if (tokenExists)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                            {
                                await WriteLogWithExit(ServiceSetupLogInformation.ResultType.Passed);
                                this.dialogService?.Dismiss();
                                AlreadySignIn= tokenExists;
                            });
                        }
                    }
                },
                redirectHtml,
                country,
                langID);
        }

        private async Task WriteLogWithExit(ServiceSetupLogInformation.ResultType type)
        {
            // For every result type, both timers are stopped and the result is recorded. The logs
            // themselves are written here only for NoEvent (cancel); for Passed the completed flag
            // stays true and nothing is written yet.
            ServiceSetupLogInformation.Instance.ZaldenoLoginTime.StopTimeMeasure();
            BplusServiceSetupLogInformation.Instance.ZaldenoLoginPageDisplayTime.StopTimeMeasure();

            if (ServiceSetupLogInformation.Instance.ManualOpenLoginPage == ServiceSetupLogInformation.EventPattern.NoOpportunity)
            {
                ServiceSetupLogInformation.Instance.ManualOpenLoginPage = ServiceSetupLogInformation.EventPattern.NotOccurred;
            }

            ServiceSetupLogInformation.Instance.ZaldenoLoginResult = type;
            BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(true);

            if (type == ServiceSetupLogInformation.ResultType.NoEvent)
            {
                // Cancel overrides the true set just above, so the second log records login as not
                // completed before both logs are written.
                BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(false);

                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(this.SetupInformationContainer.SelectedDeviceInfo,
                            this.SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);

                await ServiceSetupLogInformation.Instance.WriteServiceLog(SetupInformationContainer.SelectedDeviceInfo);
            }
        }

        public void MessageDialogButtonSelected(MessageDialogService dialogService, MessageDialogButton button)
        {
            // The dialog is dismissed before the button's action runs; noButton has no action, so
            // choosing no only closes the dialog.
            dialogService.Dismiss();
            button.PressedAction?.Invoke();
        }
    }
}
