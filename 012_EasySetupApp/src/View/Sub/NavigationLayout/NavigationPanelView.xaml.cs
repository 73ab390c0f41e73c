using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The step bar above a step-bar page: the device's icon and name, and each step with its state (NavigationPanelDispObj).
    /// </summary>
    public partial class NavigationPanelView : UserControl
    {
        public NavigationPanelView()
        {
            InitializeComponent();
        }
    }
}
