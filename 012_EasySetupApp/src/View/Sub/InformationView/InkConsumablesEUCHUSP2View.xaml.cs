using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesEUCHUSP2ViewModel).
    /// </summary>
    public partial class InkConsumablesEUCHUSP2View : UserControl
    {
        public InkConsumablesEUCHUSP2View()
        {
            InitializeComponent();
        }
    }
}
