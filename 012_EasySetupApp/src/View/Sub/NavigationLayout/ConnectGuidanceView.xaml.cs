using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// How to connect the device by cable or USB (ConnectGuidanceViewModel).
    /// </summary>
    public partial class ConnectGuidanceView : UserControl
    {
        public ConnectGuidanceView()
        {
            InitializeComponent();
        }
    }
}
