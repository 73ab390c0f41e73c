using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The service's benefit page in a web view, with Maybe later and Try it now (BenefitViewModel).
    /// </summary>
    public partial class BenefitView : UserControl
    {
        public BenefitView()
        {
            InitializeComponent();
        }
    }
}
