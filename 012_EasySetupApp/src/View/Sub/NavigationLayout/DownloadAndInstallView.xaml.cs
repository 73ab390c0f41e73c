using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// Download and install progress, their errors, and the information carousel meanwhile (DownloadAndInstallViewModel).
    /// </summary>
    public partial class DownloadAndInstallView : UserControl
    {
        public DownloadAndInstallView()
        {
            InitializeComponent();
        }
    }
}
