/*
 * Holds the content of a general message dialog and the commands its view binds to. Button choices
 * are not handled here. ButtonSelectedCommand passes the chosen button to the listener of the
 * owning service, which decides whether to dismiss the dialog and what to run, as
 * InitialSetupGuidanceDialogViewModel does.
 */
using EasySetup.App.Presentation;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;

namespace EasySetup.App.ViewModel.Dialog
{
    public class MessageDialogViewModel
    {
        MessageDialogService service;

        /// <summary>
        /// These are plain auto-properties with no change notification, so they should be set
        /// before the view reads them.
        /// </summary>
        public MessageDialogType MessageType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<MessageDialogButton> Buttons { get; set; }
        public bool ShouldShowSupportSiteButton { get; set; }
        public string Url { get; set; }
        public Action DialogClosedAction { get; set; }

        public bool ShouldShowOpenButton { get; set; }
        public string OpenButtonTitle { get; set; }
        public Action OpenCommandAction { get; set; }

        private RelayCommand<MessageDialogButton> buttonSelectedCommand;
        public RelayCommand<MessageDialogButton> ButtonSelectedCommand
        {
            get
            {
                return buttonSelectedCommand ?? (buttonSelectedCommand = new RelayCommand<MessageDialogButton>(
                    (button) =>
                    {
                        var listener = this.service.GetListener();
                        // The service is passed along so the listener can dismiss this particular
                        // dialog.
                        listener.MessageDialogButtonSelected(this.service, button);
                    }));
            }
        }

        private RelayCommand linkCommand;
        public RelayCommand LinkCommand
        {
            get
            {
                return linkCommand ?? (linkCommand = new RelayCommand(
                    () =>
                    {
                    }));
            }
        }

        private RelayCommand openCommand;
        public RelayCommand OpenCommand
        {
            get
            {
                return openCommand ?? (openCommand = new RelayCommand(
                    () =>
                    {
                        // Does nothing when no OpenCommandAction is set.
                        this.OpenCommandAction?.Invoke();
                    }));
            }
        }

        public MessageDialogViewModel(MessageDialogService service)
        {
            this.service = service;
        }

        private RelayCommand afterClosedActionCommand;
        public RelayCommand AfterClosedActionCommand
        {
            get
            {
                return afterClosedActionCommand ?? (afterClosedActionCommand = new RelayCommand(
                    () =>
                    {
                        // Runs DialogClosedAction if one is set; the view decides when this
                        // command fires.
                        this.DialogClosedAction?.Invoke();
                    }));
            }
        }
    }
}
