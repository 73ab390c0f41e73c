using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The full-package download and its result (DownloadViewModel).
    /// </summary>
    public partial class DownloadView : UserControl
    {
        public DownloadView()
        {
            InitializeComponent();
        }
    }
}
