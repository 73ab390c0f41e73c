/*
 * Runs the admin-password step of the setup wizard. Two text fields and a consent checkbox decide
 * whether Next is enabled. Pressing Next validates the password, refreshes the selected device's
 * setup state, and then either sets the password and starts device setup or routes elsewhere. The
 * private nextID field holds the result: CanSetPassword and SetPasswordAndStartSetup overwrite it,
 * and NextViewID reports it. Rule failures return Suspend, while device or connection failures
 * show a warning dialog and steer nextID back to device selection.
 */
using EasySetup.App.Model;
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using EasySetup.Core.MIB.Phoenix;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// 管理者パスワード登録画面のViewModel
    /// </summary>
    class SetAdminPasswordViewModel : NavigationLayoutViewModelBase, IMessageDialogServiceListener
    {
        /// <summary>
        /// Backing fields for the bound inputs. They start null, which CheckNumberOfPassword reads
        /// as "not yet typed", so it leaves Next as it was.
        /// </summary>
        private string password;
        private string confirmPassword;
        private bool isUserChecked;

        public override SubViewID ViewID => SubViewID.SetAdminPasswordView;

        /// <summary>
        /// Unlike BackViewID, this is not fixed: it reads nextID, which starts at
        /// InitialSetupGuidanceView and is rewritten during each Next click.
        /// </summary>
        public override SubViewID NextViewID => nextID;

        public override SubViewID BackViewID => SubViewID.SelectDeviceView;

        public override string ViewTitleName
        {
            get { return Resources.SET_ADMIN_PASSWORD_VIEW_TITLE; }
            protected set { }
        }

        public override bool IsWindowCloseEnabled
        {
            get { return true; }
            protected set { }
        }

        public override TransitionButtonDispObj RTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public override TransitionButtonDispObj  RTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Back, isVisible: true, isEnabled: true);

        /// <summary>
        /// Next starts disabled; only CheckNumberOfPassword, DisableMouseState and EnableMouseState
        /// change it afterwards.
        /// </summary>
        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, isVisible: true, isEnabled: false);

        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public override TransitionButtonDispObj LTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        public string Password
        {
            get { return password; }
            set
            {
                // A change is accepted only when PasswordUtils allows the text, but an empty
                // string is always taken, so clearing the field works and raises the change again
                // even when it was already empty. Rejected text leaves the stored value and the
                // button state untouched.
                if ((value != password && PasswordUtils.IsAvailableInputText(value)) || value == "")
                {
                    password = value;
                    RaisePropertyChanged(() => Password);
                    CheckNumberOfPassword();
                }
            }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                // Same filter as Password: an allowed new value or an empty string is stored, and
                // the Next button is re-evaluated.
                if ((value != confirmPassword && PasswordUtils.IsAvailableInputText(value)) || value == "")
                {
                    confirmPassword = value;
                    RaisePropertyChanged(() => ConfirmPassword);
                    CheckNumberOfPassword();
                }
            }
        }

        public bool IsUserChecked
        {
            get { return isUserChecked; }
            set
            {
                if (value != isUserChecked)
                {
                    isUserChecked = value;
                    RaisePropertyChanged(() => IsUserChecked);
                }
                // Runs even when the value did not change, so setting the checkbox always
                // re-evaluates whether Next may be enabled.
                CheckNumberOfPassword();
            }
        }

        public SetAdminPasswordViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.InitialSetup)
        {
        }

        /// <summary>
        /// NEXT（右下グレイホワイトボタン）が呼ばれた時の動作
        /// </summary>
        /// <returns>TransitionActionType</returns>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            // Suspend keeps the user on this view; the dialog for the failing rule has already
            // been shown inside IsMatchPasswordRule.
            if (!IsMatchPasswordRule())
            {
                return TransitionActionType.Suspend;
            }
            // A wait cursor and disabled Back and Next cover the device query. EnableMouseState
            // turns both buttons back on whatever the current field lengths are.
            DisableMouseState();
            // Refreshes DeviceSetupStartState and DeviceSetupCompState, which CanSetPassword reads
            // right after.
            await SetupInformationContainer.SelectedDeviceInfo.UpdateDeviceInitialSetupState();
            EnableMouseState();
            if (!CanSetPassword(SetupInformationContainer.SelectedDeviceInfo))
            {
                // A skip branch has chosen a later view; only a return to device selection is a
                // failure.
                if (nextID != SubViewID.SelectDeviceView)
                {
                    return TransitionActionType.Normal;
                }
                // Separates the two reasons for SelectDeviceView: a failed connection in the start
                // state gets the connection dialog. Any other case, such as an Undefined start
                // state or a failing completion state, gets the generic error dialog.
                if (SetupInformationContainer.SelectedDeviceInfo.DeviceSetupStartState == DeviceInitialSetupState.ConnectionFailed)
                {
                    DebugLog.WriteLog("Failed to Set Password: ConnectionError", DebugLog.LogTypeDebug);
                    OpenConnectionErrorDialog();
                }
                else
                {
                    DebugLog.WriteLog("Failed to Set Password: InitialSetupStarted", DebugLog.LogTypeDebug);
                    OpenSetPassErrorDialog();
                }
                // The navigation uses the nextID CanSetPassword chose, SelectDeviceView.
                return TransitionActionType.Normal;
            }
            DisableMouseState();
            // Reached only when both states are NotCompleted. On failure nextID is already
            // SelectDeviceView, so the Normal return below follows the dialog back to device
            // selection.
            bool setResult = await SetPasswordAndStartSetup();
            EnableMouseState();
            if (!setResult)
            {
                DebugLog.WriteLog("Failed to Set Password: ConnectionError", DebugLog.LogTypeDebug);
                OpenConnectionErrorDialog();
            }
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// BACK（中央ホワイトボタン）ボタンを押した時に呼ばれる処理です。
        /// </summary>
        /// <returns></returns>
        public override async Task<TransitionActionType> OnRTrans2ButtonClickCommand()
        {
            // Records the step as closed in the setup log before returning Normal; BackViewID is
            // fixed at SelectDeviceView.
            HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.Close;
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// Destination chosen by the most recent Next click; it starts at the guidance view.
        /// </summary>
        private SubViewID nextID = SubViewID.InitialSetupGuidanceView;

        /// <summary>
        /// Enables Next only when both fields are 8 to 32 characters long inclusive and the
        /// checkbox is ticked. For example, lengths 8 and 32 with the box ticked enable it, while a
        /// 7- or 33-character entry disables it. Whether the two strings match is checked only on
        /// click, in IsMatchPasswordRule.
        /// </summary>
        private void CheckNumberOfPassword()
        {
            // While either field has never been assigned, the button keeps its current state,
            // which is initially disabled.
            if (this.Password == null || this.ConfirmPassword == null)
            {
                return;
            }
            if (this.Password.Length <= 32 && this.Password.Length >= 8 && this.ConfirmPassword.Length <= 32 && this.ConfirmPassword.Length >= 8)
            {
                this.RTrans3Button.IsEnabled = isUserChecked;
            }
            else
            {
                this.RTrans3Button.IsEnabled = false;
            }
        }

        /// <summary>
        /// Checks match, then the weak list, then the prohibited list. It stops at the first
        /// failure, so each click shows at most one dialog.
        /// </summary>
        private bool IsMatchPasswordRule()
        {
            if (!IsMatchPassword(Password, ConfirmPassword))
            {
                return false;
            }
            if (PasswordUtils.IsMatchWithWeakPassword(Password))
            {
                OpenWeakPassErrorDialog();
                return false;
            }
            if (PasswordUtils.IsProhibitedPassword(Password))
            {
                OpenProhibitedPassErrorDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 入力文字列が一致しているかを判定し、一致していない場合にはダイアログを表示します。
        /// </summary>
        /// <param name="password">1回目の入力文字列</param>
        /// <param name="confirmStr">再入力した文字列</param>
        /// <returns>一致していたらtrue、一致していなかったらfalse</returns>
        private bool IsMatchPassword(string password, string confirmStr)
        {
            // string.Equals is ordinal and case-sensitive: "Abc12345" and "abc12345" count as a
            // mismatch.
            if (!password.Equals(confirmStr))
            {
                var errorDialog = new MessageDialogService();
                string title = Resources.PASSWORD_MISMATCH_ERROR_DIALOG_TITLE;
                string message = Resources.PASSWORD_MISMATCH_ERROR_DIALOG_MESSAGE;
                var okButton = new MessageDialogButton() { Title = Resources.OK_FUNCTION };
                var buttons = new List<MessageDialogButton>() { okButton };
                // The OK button has no PressedAction, so choosing it only dismisses the dialog
                // through MessageDialogButtonSelected.
                errorDialog.Show(this, MessageDialogType.Warning, title, message, buttons);
                return false;
            }
            return true;
        }

        private void OpenWeakPassErrorDialog()
        {
            var errorDialog = new MessageDialogService();
            string title = Resources.SET_ADMIN_PASSWORD_GUIDANCE_LIMIT_TITLE;
            string message = Resources.PASSWORD_WEAK_ERROR_DIALOG_MESSAGE;
            var okButton = new MessageDialogButton() { Title = Resources.OK_FUNCTION };
            var buttons = new List<MessageDialogButton>() { okButton };
            errorDialog.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        private void OpenSetPassErrorDialog()
        {
            var errorDialog = new MessageDialogService();
            string title = Resources.PASSWORD_UNEXPECTED_ERROR_DIALOG_TITLE;
            string message = Resources.PASSWORD_UNEXPECTED_ERROR_DIALOG_MESSAGE;
            var okButton = new MessageDialogButton() { Title = Resources.OK_FUNCTION };
            var buttons = new List<MessageDialogButton>() { okButton };
            errorDialog.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        /// <summary>
        /// Shown both when the refreshed start state is ConnectionFailed and when setting the
        /// password or starting setup returns false.
        /// </summary>
        private void OpenConnectionErrorDialog()
        {
            var errorDialog = new MessageDialogService();
            string title = Resources.INITIAL_SETUP_CONNECTION_FAILED_TITLE;
            string message = Resources.INITIAL_SETUP_CONNECTION_FAILED_MESSAGE;
            var okButton = new MessageDialogButton() { Title = Resources.OK_FUNCTION };
            var buttons = new List<MessageDialogButton>() { okButton };
            errorDialog.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        /// <summary>
        /// Shares its title resource with the weak-password dialog; only the message differs.
        /// </summary>
        private void OpenProhibitedPassErrorDialog()
        {
            var errorDialog = new MessageDialogService();
            string title = Resources.SET_ADMIN_PASSWORD_GUIDANCE_LIMIT_TITLE;
            string message = Resources.SET_ADMIN_PASSWORD_GUIDANCE_LIMIT_Message4;
            var okButton = new MessageDialogButton() { Title = Resources.OK_FUNCTION };
            var buttons = new List<MessageDialogButton>() { okButton };
            errorDialog.Show(this, MessageDialogType.Warning, title, message, buttons);
        }

        /// <summary>
        /// Makes two device calls in sequence; if either fails, nextID becomes SelectDeviceView and
        /// the method returns false. The password is copied into
        /// SetupInformationContainer.AdminPassword once the first call succeeds, so it stays there
        /// even if StartDeviceSetup then fails.
        /// </summary>
        private async Task<bool> SetPasswordAndStartSetup()
        {
            var deviceInitialSetupStartService = new DeviceInitialSetupStartService(SetupInformationContainer.SelectedDeviceInfo);
            if(!await deviceInitialSetupStartService.SetAdminPassword(Password))
            {
                nextID = SubViewID.SelectDeviceView;
                return false;
            }
            SetupInformationContainer.AdminPassword = Password;
            if(!await deviceInitialSetupStartService.StartDeviceSetup())
            {
                nextID = SubViewID.SelectDeviceView;
                return false;
            }
            nextID = SubViewID.InitialSetupGuidanceView;
            return true;
        }

        /// <summary>
        /// Initial Setupが開始可能かを判定します。
        /// 開始不可能の場合にはnextIDをSelectDeviceViewに設定します。
        /// </summary>
        /// <param name="info">デバイス状態情報</param>
        /// <returns>Initial Setupが開始可能状態ならtrue、不可能状態ならfalse</returns>
        private bool CanSetPassword(FoundDeviceInfo info)
        {
            // Error is the default log result; only the branches that lead forward overwrite it
            // with NoEvent.
            HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.Error;
            // The start state must be Completed or NotCompleted, and the completion state then
            // decides. Completed goes to SelectSoftwareView and returns false. NotCompleted with a
            // Completed start goes to InitialSetupGuidanceView and returns false. Both
            // NotCompleted goes to InitialSetupGuidanceView and returns true. Every other
            // combination goes to SelectDeviceView and returns false.
            switch (info.DeviceSetupStartState)
            {
                // 接続失敗の場合
                case DeviceInitialSetupState.ConnectionFailed:
                // 初期設定中
                case DeviceInitialSetupState.Undefined:
                default:
                    nextID = SubViewID.SelectDeviceView;
                    return false;
                case DeviceInitialSetupState.Completed:
                case DeviceInitialSetupState.NotCompleted:
                    switch (info.DeviceSetupCompState)
                    {
                        // 接続失敗の場合
                        case DeviceInitialSetupState.ConnectionFailed:
                        // 初期設定中
                        case DeviceInitialSetupState.Undefined:
                        default:
                            nextID = SubViewID.SelectDeviceView;
                            return false;
                        case DeviceInitialSetupState.Completed:
                            HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.NoEvent;
                            // The device has already finished initial setup, so the password step
                            // is skipped and the wizard jumps to software selection.
                            nextID = SubViewID.SelectSoftwareView;
                            return false;
                        case DeviceInitialSetupState.NotCompleted:
                            // This case already fixes DeviceSetupCompState as NotCompleted, so
                            // only the start state decides. A Completed start means setup has
                            // begun, so the password is not set again.
                            if (info.DeviceSetupCompState == DeviceInitialSetupState.NotCompleted &&
                                info.DeviceSetupStartState == DeviceInitialSetupState.Completed)
                            {
                                HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.NoEvent;
                                nextID = SubViewID.InitialSetupGuidanceView;
                                return false;
                            }
                            HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.NoEvent;
                            nextID = SubViewID.InitialSetupGuidanceView;
                            // The only true result: both states are NotCompleted, so the click
                            // handler goes on to set the password.
                            return true;
                    }
            }
        }

        private void DisableMouseState()
        {
			RTrans3Button.IsEnabled = false;
            RTrans2Button.IsEnabled = false;

            // Cursor changes must happen on the UI thread; when called from another thread, Invoke
            // runs the change there synchronously.
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    Cursor wait = Cursors.Wait;
                    Mouse.OverrideCursor = wait;
                    return wait;
                });
            }

        }

        private void EnableMouseState()
        {
            RTrans3Button.IsEnabled = true;
            RTrans2Button.IsEnabled = true;

            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    Cursor arrow = Cursors.Arrow;
                    Mouse.OverrideCursor = arrow;
                    return arrow;
                });
            }
        }

        /// <summary>
        /// Listener callback for every dialog this view opens: it closes the dialog, then runs the
        /// button's action if one was set.
        /// </summary>
        public void MessageDialogButtonSelected(MessageDialogService dialogService, MessageDialogButton button)
        {
            dialogService.Dismiss();
            button.PressedAction?.Invoke();
        }
    }
}
