/*
 * Shows a modal guidance dialog for one found device that was given at construction. The same
 * device info goes to a new view model each time Show is called, and the listener is kept for the
 * view model to fetch. The window is owned by the main window and opens centered on it.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.App.Presentation
{
    public class InitialSetupGuidanceDialogService
    {
        private IInitialSetupGuidanceDialogListener listener = null;
        private System.Windows.Window window = null;
        private FoundDeviceInfo deviceInfo;

        /// <summary>
        /// The device info is fixed for the lifetime of this service, so showing a different device
        /// needs a new instance.
        /// </summary>
        public InitialSetupGuidanceDialogService(FoundDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public void Show(IInitialSetupGuidanceDialogListener listener)
        {
            this.listener = listener;

            // Each Show builds a new window and view model and replaces the previous window
            // reference.
            this.window = CreateWindow();
            this.window.DataContext = new InitialSetupGuidanceDialogViewModel(this, deviceInfo);
            this.window.ShowDialog();
        }

        private static System.Windows.Window CreateWindow()
        {
            var window = new InitialSetupGuidanceDialogView();
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = false;
            return window;
        }

        public void Dismiss()
        {
            // The null check makes Dismiss harmless if Show was never called.
            if (window != null)
            {
                window.Close();
            }
        }

        public IInitialSetupGuidanceDialogListener GetListener()
        {
            return listener;
        }
    }
}
