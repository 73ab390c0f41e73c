using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesJPP2ViewModel).
    /// </summary>
    public partial class InkConsumablesJPP2View : UserControl
    {
        public InkConsumablesJPP2View()
        {
            InitializeComponent();
        }
    }
}
