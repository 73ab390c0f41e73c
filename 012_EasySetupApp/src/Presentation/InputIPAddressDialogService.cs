/*
 * Shows a modal dialog for entering an IP address and keeps the caller's listener so the view
 * model can reach it through GetListener. The view model gets only this service and reports back
 * through that listener. The window opens centered on the main window and stays out of the
 * taskbar.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using System.Windows;

namespace EasySetup.App.Presentation
{
    public class InputIPAddressDialogService
    {
        private IInputIPAddressDialogListener listener = null;
        private Window window = null;

        public void Show(IInputIPAddressDialogListener listener)
        {
            // The listener is stored before the blocking ShowDialog, so it can be retrieved while
            // the dialog is still open.
            this.listener = listener;

            this.window = CreateWindow();
            this.window.DataContext = new InputIPAddressDialogViewModel(this);
            // Execution stops here until the window closes.
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new InputIPAddressDialogView()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
        }

        /// <summary>
        /// ダイアログを閉じる（PresentationViewModelからのみ呼ばれる前提）
        /// </summary>
        public void Dismiss()
        {
            // Without a prior Show the window is null and nothing is closed.
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// ダイアログ制御クラスを返す
        /// </summary>
        /// <returns></returns>
        public IInputIPAddressDialogListener GetListener()
        {
            return listener;
        }
    }
}
