using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: downloading and running the WLAN setup wizard (WlanSetupWizardDownloadDialogViewModel).
    /// </summary>
    public partial class WlanSetupWizardDownloadDialogView : Window
    {
        public WlanSetupWizardDownloadDialogView()
        {
            InitializeComponent();
        }
    }
}
