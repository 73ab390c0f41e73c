/*
 * Callbacks for when initial setup guidance finishes or the device connection fails.
 */
namespace EasySetup.App.Presentation
{
    public interface IInitialSetupGuidanceDialogListener
    {
        void InitialSetupCompleted(InitialSetupGuidanceDialogService dialogService);

        void DeviceConnectionFailed(InitialSetupGuidanceDialogService dialogService);
    }
}
