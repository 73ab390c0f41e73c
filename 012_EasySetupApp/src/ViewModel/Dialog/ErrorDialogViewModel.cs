/*
 * Holds the fixed title and message of an error dialog and provides an OK command that dismisses
 * the dialog through its service.
 */
using EasySetup.App.Presentation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using EasySetup.Core.Log;

namespace EasySetup.App.ViewModel.Dialog
{
    public class ErrorDialogViewModel : ViewModelBase
    {
        ErrorDialogService dialogService;

        /// <summary>
        /// Get-only, so the text is set once in the constructor and never changes.
        /// </summary>
        public string ErrorTitle { get; }
        public string ErrorMessage { get; }

        private RelayCommand okCommand;
        public RelayCommand OkCommand
        {
            get
            {
                return okCommand ?? (okCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // With a null service, OK does nothing instead of throwing.
                    dialogService?.Dismiss();
                }));
            }
        }

        public ErrorDialogViewModel(ErrorDialogService dialogService, string title, string message)
        {
            this.dialogService = dialogService;
            this.ErrorTitle = title;
            this.ErrorMessage = message;

        }
    }
}
