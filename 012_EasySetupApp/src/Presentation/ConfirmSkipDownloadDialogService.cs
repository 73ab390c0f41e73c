/*
 * Shows a modal confirmation dialog centered on the main window. It passes the view model this
 * service and an action to continue with, and keeps the listener for later lookup. Show returns
 * only after the window closes, either by Dismiss or by the user.
 */
using EasySetup.App.View.Dialog;
using EasySetup.App.ViewModel.Dialog;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using System;
using System.Windows;

namespace EasySetup.App.Presentation
{
    public class ConfirmSkipDownloadDialogService
    {
        private IConfirmSkipDownloadDialogListener listener = null;
        private Window window = null;

        /// <summary>
        /// The continue action is not run here; it is only handed to the view model.
        /// </summary>
        public void Show(IConfirmSkipDownloadDialogListener listener, Action continueAction)
        {
            // The listener is stored before the blocking ShowDialog call, so GetListener already
            // returns it while the dialog is open.
            this.listener = listener;

            this.window = CreateWindow();
            this.window.DataContext = new ConfirmSkipDownloadDialogViewModel(this, continueAction);
            this.window.ShowDialog();
        }

        private static Window CreateWindow()
        {
            return new ConfirmSkipDownloadDialogView()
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
            // If Show was never called, the window is null and nothing happens.
            window?.Close();
        }

        /// <summary>
        /// ダイアログ制御クラスを返す
        /// </summary>
        /// <returns></returns>
        public IConfirmSkipDownloadDialogListener GetListener()
        {
            return listener;
        }
    }
}
