using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The short search before the device list, and the WLAN wizard download when nothing is found (PreDeviceSearchViewModel).
    /// </summary>
    public partial class PreDeviceSearchView : UserControl
    {
        public PreDeviceSearchView()
        {
            InitializeComponent();
        }
    }
}
