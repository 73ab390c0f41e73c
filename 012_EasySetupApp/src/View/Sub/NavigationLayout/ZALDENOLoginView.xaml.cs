using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// Sign-in to the account in the browser (ZALDENOLoginViewModel).
    /// </summary>
    public partial class ZALDENOLoginView : UserControl
    {
        public ZALDENOLoginView()
        {
            InitializeComponent();
        }
    }
}
