/*
 * Skip-download confirmation callbacks; choosing to skip also passes an action to continue with.
 */
using System;

namespace EasySetup.App.Presentation
{
    public interface IConfirmSkipDownloadDialogListener
    {
        void SkipDonwnloadSelected(ConfirmSkipDownloadDialogService dialogService, Action continueAction);

        void SkipDonwnloadCanceled(ConfirmSkipDownloadDialogService dialogService);
    }
}
