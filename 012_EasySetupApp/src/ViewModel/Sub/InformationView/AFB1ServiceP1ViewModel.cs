/*
 * Opens the B1 subscription web page from an information panel: the LinkCommand is created on
 * first read, and it calls Show, which reads the URL from the application settings and starts it
 * as a process.
 */
using EasySetup.Core;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class AFB1ServiceP1ViewModel : InformationContentViewModelBase
    {
        /// <summary>
        /// Gets the Link command.
        /// </summary>
        private RelayCommand? linkCommand;
        /// <summary>
        /// Gets the Link command.
        /// </summary>
        public RelayCommand LinkCommand
        {
            get
            {
                // The command is created once and reused, so every binding gets the same instance.
                return linkCommand
                    ?? (linkCommand = new RelayCommand(
                    () =>
                    {
                        Show();
                    }));
            }
        }

        private void Show()
        {
            string path = ApplicationService.Instance.Settings.WebUrlInformation?.SubscriptionB1URL;
            // A missing information section or an empty URL makes the link do nothing.
            if (string.IsNullOrEmpty(path) == false)
            {
                try
                {
                    // Any exception from starting the process is swallowed, so a failed launch
                    // shows nothing to the user.
                    Process.Start(path);
                }
                catch
                {
                }
            }
        }
    }
}
