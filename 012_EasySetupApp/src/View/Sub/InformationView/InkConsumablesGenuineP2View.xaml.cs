using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesGenuineP2ViewModel).
    /// </summary>
    public partial class InkConsumablesGenuineP2View : UserControl
    {
        public InkConsumablesGenuineP2View()
        {
            InitializeComponent();
        }
    }
}
