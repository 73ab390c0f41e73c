/*
 * Backs the dialog that asks whether to skip a download. Continue and Cancel both report to the
 * listener obtained from the dialog service. Continue also hands over the action supplied at
 * construction, so the listener decides whether and when to run it.
 */
using System;
using GalaSoft.MvvmLight.Command;
using EasySetup.App.Presentation;

namespace EasySetup.App.ViewModel.Dialog
{
    public class ConfirmSkipDownloadDialogViewModel
    {
        ConfirmSkipDownloadDialogService dialogService;

        /// <summary>
        /// Never run here; it is only passed to the listener when Continue is chosen.
        /// </summary>
        Action continueAction;

        private RelayCommand continueCommand;
        public RelayCommand ContinueCommand
        {
            get 
            {
                return continueCommand ?? (continueCommand = new RelayCommand(() =>
                {
                    dialogService.GetListener().SkipDonwnloadSelected(this.dialogService, continueAction);

                }));
            }
        }

        private RelayCommand cancelCommand;
        public RelayCommand CancelCommand
        {
            get 
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(() =>
                {
                    dialogService.GetListener().SkipDonwnloadCanceled(dialogService);

                }));
            }
        }

        public ConfirmSkipDownloadDialogViewModel(ConfirmSkipDownloadDialogService dialogService, Action continueAction)
        {
            this.dialogService = dialogService;
            this.continueAction = continueAction;
        }
    }
}
