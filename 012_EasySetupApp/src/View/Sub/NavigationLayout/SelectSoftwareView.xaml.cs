using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// Standard or custom install, the software list and the download folder (SelectSoftwareViewModel).
    /// </summary>
    public partial class SelectSoftwareView : UserControl
    {
        public SelectSoftwareView()
        {
            InitializeComponent();
        }
    }
}
