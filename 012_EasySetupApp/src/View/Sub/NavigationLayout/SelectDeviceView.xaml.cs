using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The found devices: pick one, search again, type an IP address or run the WLAN wizard (SelectDeviceViewModel).
    /// </summary>
    public partial class SelectDeviceView : UserControl
    {
        public SelectDeviceView()
        {
            InitializeComponent();
        }
    }
}
