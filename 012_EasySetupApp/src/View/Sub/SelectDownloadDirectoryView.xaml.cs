using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The folder the package is downloaded to (SelectDownloadDirectoryViewModel).
    /// </summary>
    public partial class SelectDownloadDirectoryView : UserControl
    {
        public SelectDownloadDirectoryView()
        {
            InitializeComponent();
        }
    }
}
