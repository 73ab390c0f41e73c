using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: the device's initial-setup guide in a web view, with Retry and Complete (InitialSetupGuidanceDialogViewModel).
    /// </summary>
    public partial class InitialSetupGuidanceDialogView : Window
    {
        public InitialSetupGuidanceDialogView()
        {
            InitializeComponent();
        }
    }
}
