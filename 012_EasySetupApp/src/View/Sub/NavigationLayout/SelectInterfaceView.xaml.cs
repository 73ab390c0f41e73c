using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The connection choice: wireless, or wired/USB (SelectInterfaceViewModel).
    /// </summary>
    public partial class SelectInterfaceView : UserControl
    {
        public SelectInterfaceView()
        {
            InitializeComponent();
        }
    }
}
