using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink, its Japanese text only when Japanese is chosen (InkConsumablesJPP3ViewModel).
    /// </summary>
    public partial class InkConsumablesJPP3View : UserControl
    {
        public InkConsumablesJPP3View()
        {
            InitializeComponent();
        }
    }
}
