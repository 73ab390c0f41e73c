/*
 * Backs a dialog whose only command, Close, dismisses it through the dialog service passed to the
 * constructor.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using EasySetup.App.Presentation;

namespace EasySetup.App.ViewModel.Dialog
{
    public class OSSLicenseDialogViewModel : ViewModelBase
    {
        OSSLicenseDialogService dialogService;

        private RelayCommand closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new RelayCommand(
                    () =>
                    {
                        // With a null service, Close does nothing instead of throwing.
                        dialogService?.Dismiss();
                    }));
            }
        }

        public OSSLicenseDialogViewModel(OSSLicenseDialogService service)
        {
            dialogService = service;
        }
    }
}
