using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The page behind the initial-setup guidance dialog, which it opens when shown (InitialSetupGuidanceViewModel).
    /// </summary>
    public partial class InitialSetupGuidanceView : UserControl
    {
        public InitialSetupGuidanceView()
        {
            InitializeComponent();
        }
    }
}
