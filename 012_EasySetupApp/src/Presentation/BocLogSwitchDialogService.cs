/*
 * Shows a modal dialog owned by the main window and binds it to a view model that receives this
 * service and the sendable flag. The listener is kept so the view model can fetch it through
 * GetListener. Show blocks until the window closes, for example when Dismiss is called.
 */
using System.Windows;
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;

namespace EasySetup.App.Presentation
{
    public class BocLogSwitchDialogService
    {
        private IBocLogSwitchDialogListener listener = null;
        private Window window = null;

        public void Show(IBocLogSwitchDialogListener listener, bool sendable)
        {
            this.listener = listener;

            this.window = CreateWindow();
            this.window.DataContext = new BocLogSwitchDialogViewModel(this, sendable);
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new BocLogSwitchDialogView()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }

        public void Dismiss()
        {
            // Before the first Show there is no window, so this call does nothing.
            window?.Close();
        }

        public IBocLogSwitchDialogListener GetListener()
        {
            return this.listener;
        }
    }
}
