/*
 * Shows a modal download dialog for the wireless LAN setup wizard, passing the setup information
 * container to its view model. The listener is kept so the view model can reach it through
 * GetListener. The window is owned by and centered on the main window.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using System.Windows;

namespace EasySetup.App.Presentation
{
    public class WlanSetupWizardDownloadDialogService
    {
        private IWlanSetupWizardDownloadDialogListener listener = null;
        private Window window = null;
        public void Show(IWlanSetupWizardDownloadDialogListener listener, SetupInformationContainer container)
        {
            // The listener is saved before the blocking ShowDialog, so it is already available
            // while the dialog runs.
            this.listener = listener;

            this.window = CreateWindow();
            // The container is passed as is, so the view model works with the caller's own setup
            // data.
            this.window.DataContext = new WlanSetupWizardDownloadDialogViewModel(this, container);
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new WlanSetupWizardDownloadDialogView()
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
            // This has no effect before Show has created the window.
            window?.Close();
        }

        /// <summary>
        /// ダイアログ制御クラスを返す
        /// </summary>
        /// <returns></returns>
        public IWlanSetupWizardDownloadDialogListener GetListener()
        {
            return listener;
        }
    }
}
