/*
 * Callbacks for the setup-wizard download dialog's three outcomes: completion, which also passes a
 * package control service, an error, or cancellation.
 */
using EasySetup.Core.PackageControl;

namespace EasySetup.App.Presentation
{
    public interface IWlanSetupWizardDownloadDialogListener
    {
        void ProgressCompleted(WlanSetupWizardDownloadDialogService dialogService, WlanWizardControlBaseService packageControlService);

        void ProgressErrorOccured(WlanSetupWizardDownloadDialogService dialogService);

        void ProgressCanceled(WlanSetupWizardDownloadDialogService dialogService);
    }
}
