using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesEUCHP3ViewModel).
    /// </summary>
    public partial class InkConsumablesEUCHP3View : UserControl
    {
        public InkConsumablesEUCHP3View()
        {
            InitializeComponent();
        }
    }
}
