using EasySetup.Core;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows;

namespace EasySetup.App
{
    /// <summary>
    /// The wizard's start: the UI dispatcher for MvvmLight, the settings, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raised when the application exits; the web views dispose themselves on it.
        /// </summary>
        public event EventHandler OnAPPExiting;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            ApplicationService.Instance.Initialize(false);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            OnAPPExiting?.Invoke(this, EventArgs.Empty);
            base.OnExit(e);
        }
    }
}
