using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesUSP3ViewModel).
    /// </summary>
    public partial class InkConsumablesUSP3View : UserControl
    {
        public InkConsumablesUSP3View()
        {
            InitializeComponent();
        }
    }
}
