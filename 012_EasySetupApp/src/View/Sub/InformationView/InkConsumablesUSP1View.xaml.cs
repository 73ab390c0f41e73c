using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesUSP1ViewModel).
    /// </summary>
    public partial class InkConsumablesUSP1View : UserControl
    {
        public InkConsumablesUSP1View()
        {
            InitializeComponent();
        }
    }
}
