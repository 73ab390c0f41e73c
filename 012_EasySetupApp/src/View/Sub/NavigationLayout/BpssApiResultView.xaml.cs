using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The result of the service API call (BpssApiCallResultViewModel).
    /// </summary>
    public partial class BpssApiResultView : UserControl
    {
        public BpssApiResultView()
        {
            InitializeComponent();
        }
    }
}
