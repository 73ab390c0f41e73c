/*
 * Shows the open-source license dialog as a modal window centered on the main window. The view
 * model receives this service and closes the window by calling Dismiss.
 */
using System.Windows;
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;

namespace EasySetup.App.Presentation
{
    public class OSSLicenseDialogService
    {
        private Window window = null;

        public OSSLicenseDialogService()
        {
        }

        public void Show()
        {
            this.window = CreateWindow();
            this.window.DataContext = new OSSLicenseDialogViewModel(this);
            // The caller is blocked here until the window closes.
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new OSSLicenseDialogView()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }

        /// <summary>
        /// ダイアログを閉じる（PresentationViewModelからのみ呼ばれる前提）
        /// </summary>
        public void Dismiss()
        {
            // If the dialog was never shown, there is no window and the call does nothing.
            window?.Close();
        }
    }
}
