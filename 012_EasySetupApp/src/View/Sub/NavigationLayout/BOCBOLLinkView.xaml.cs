using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// Linking the device to the account: the confirmation on the device's panel, then the link steps (BOCBOLLinkViewModel and its variants).
    /// </summary>
    public partial class BOCBOLLinkView : UserControl
    {
        public BOCBOLLinkView()
        {
            InitializeComponent();
        }
    }
}
