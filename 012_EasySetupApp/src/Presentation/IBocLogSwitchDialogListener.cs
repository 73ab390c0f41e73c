/*
 * Receives the completion of a log-switch dialog with a sendable flag.
 */
namespace EasySetup.App.Presentation
{
    public interface IBocLogSwitchDialogListener
    {
        void BocLogSwitchCompleted(BocLogSwitchDialogService dialogService, bool sendable);
    }
}
