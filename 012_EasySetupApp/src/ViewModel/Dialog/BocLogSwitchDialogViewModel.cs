/*
 * Backs a dialog with one bindable Sendable flag. The constructor seeds the flag from its
 * argument. OkCommand passes the dialog service and the flag's value at the moment it runs to the
 * listener the service returns.
 */
using EasySetup.App.Presentation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace EasySetup.App.ViewModel.Dialog
{
    public class BocLogSwitchDialogViewModel : ViewModelBase
    {
        private BocLogSwitchDialogService dialogService;
        private RelayCommand okCommand;

        private bool sendable;
        public bool Sendable
        {
            get => this.sendable;
            set
            {
                // The equality guard means a set with the current value raises no PropertyChanged,
                // so bindings are not refreshed needlessly.
                if (this.sendable != value)
                {
                    this.sendable = value;
                    this.RaisePropertyChanged(() => this.Sendable);
                }
            }
        }

        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// instance. The flag is read when the command executes, not when it is created.
        /// </summary>
        public RelayCommand OkCommand =>
            this.okCommand ?? (this.okCommand = new RelayCommand(() =>
            {
                this.dialogService.GetListener().BocLogSwitchCompleted(this.dialogService, this.Sendable);
            }));

        public BocLogSwitchDialogViewModel(BocLogSwitchDialogService dialogService, bool sendable)
        {
            this.dialogService = dialogService;
            this.Sendable = sendable;
        }
    }
}
