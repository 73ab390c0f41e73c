using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The package-list request: waiting, or why it failed (PackageInformationServerViewModel).
    /// </summary>
    public partial class PackageInformationServerView : UserControl
    {
        public PackageInformationServerView()
        {
            InitializeComponent();
        }
    }
}
