/*
 * Shows a modal message dialog whose type, text, buttons and optional support-site and open
 * buttons are all passed in by the caller. The owner window is chosen at show time, so the dialog
 * can sit on top of another dialog rather than always on the main window. The listener is stored
 * so the view model can fetch it while the dialog is open. MessageDialogButton treats buttons as
 * equal when their titles match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;

namespace EasySetup.App.Presentation
{
    public class MessageDialogService
    {
        private IMessageDialogServiceListener listener = null;
        private Window messageBox = null;

        /// <summary>
        /// By default the support-site and open buttons are hidden, the URL and open title are
        /// empty, and the close and open actions are null. Every argument is copied straight into a
        /// view model property.
        /// </summary>
        public void Show(IMessageDialogServiceListener listener, MessageDialogType type, String title, String message, List<MessageDialogButton> buttons,
            bool shouldShowSupportSiteButton = false, string url = "", Action dialogClosedAciton = null,
            bool shouldShowOpenButton = false, string openButtonTitle = "", Action openCommandAction = null)
        {
            this.listener = listener;

            this.messageBox = CreateWindow();
            this.messageBox.DataContext = new MessageDialogViewModel(this)
            {
                MessageType = type,
                Title = title,
                Message = message,
                Buttons = buttons,
                ShouldShowSupportSiteButton = shouldShowSupportSiteButton,
                Url = url,
                DialogClosedAction = dialogClosedAciton,
                ShouldShowOpenButton = shouldShowOpenButton,
                OpenButtonTitle = openButtonTitle,
                OpenCommandAction = openCommandAction,
            };
            // Blocks until the dialog closes, so any closed action and button handling happen
            // before Show returns.
            this.messageBox.ShowDialog();
        }

        private static Window CreateWindow()
        {
            // The owner is picked in order: the single active window, then the last window with a
            // data context, then the main window. For example, if another dialog is active when
            // this is called, the message is centered over that dialog.
            return new MessageDialogView()
            {
                Owner = Application.Current.Windows
                                     .OfType<Window>()
                                     .SingleOrDefault(w => w.IsActive)
                        ?? Application.Current.Windows
                                     .OfType<Window>()
                                     .LastOrDefault(w => w.DataContext != null)
                        ?? Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
        }

        /// <summary>
        /// ダイアログを閉じる（PresentationViewModelからのみ呼ばれる前提）
        /// </summary>
        public void Dismiss()
        {
            messageBox?.Close();
        }

        /// <summary>
        /// ダイアログ制御クラスを返す
        /// </summary>
        /// <returns></returns>
        public IMessageDialogServiceListener GetListener()
        {
            return listener;
        }
    }

    /// <summary>
    /// Two buttons are equal when their titles match, whatever their type, action or admin flag. So
    /// Contains or a set treats two buttons with the same title as one.
    /// </summary>
    public class MessageDialogButton : IEquatable<MessageDialogButton>
    {
        public String Title { get; set; }

        /// <summary>
        /// Only stored here; this file does not read it.
        /// </summary>
        public bool NeedsAdminRights { get; set; }

        public Action PressedAction { get; set; }

        public MessageDialogButtonType Type { get; set; }

        public bool Equals(MessageDialogButton button)
        {
            if (button == null)
            {
                return false;
            }
            return this.Title == button.Title;
        }

        public override bool Equals(object targetObject)
        {
            // Null and objects that are not buttons both give false.
            if (!(targetObject is MessageDialogButton button))
            {
                return false;
            }
            return this.Equals(button);
        }

        public override int GetHashCode()
        {
            // The hash comes from the title alone, matching Equals, so buttons that are equal also
            // hash the same.
            return this.Title.GetHashCode();
        }
    }
}
