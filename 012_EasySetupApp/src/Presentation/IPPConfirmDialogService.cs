/*
 * Shows a fixed modal confirmation dialog, with no inputs, centered on the main window. The view
 * model gets this service so it can close the window through Dismiss.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using System.Windows;

namespace EasySetup.App.Presentation
{
    public class IPPConfirmDialogService
    {
        private Window window = null;

        public IPPConfirmDialogService()
        {
        }

        public void Show()
        {
            this.window = CreateWindow();
            this.window.DataContext = new IPPConfirmDialogViewModel(this);
            // ShowDialog blocks until the window is closed.
            this.window.ShowDialog();
        }

        public void Dismiss()
        {
            // Does nothing if Show has not run yet.
            window?.Close();
        }

        private static Window CreateWindow()
        {
            return new IPPConfirmDialogView()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }
    }
}
