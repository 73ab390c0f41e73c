/*
 * Shows a modal error dialog with a given title and message, centered on the main window. The view
 * model closes it through Dismiss. Unlike the other dialog services, no listener is stored.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using System.Windows;

namespace EasySetup.App.Presentation
{
    public class ErrorDialogService
    {
        private Window window = null;

        public void Show(string title, string message)
        {
            this.window = CreateWindow();
            this.window.DataContext = new ErrorDialogViewModel(this, title, message);
            // Blocks the caller until the window closes.
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new ErrorDialogView()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void Dismiss()
        {
            // Calling Dismiss before Show has no effect, because the window is still null.
            window?.Close();
        }
    }
}
