using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesEUCHP1ViewModel).
    /// </summary>
    public partial class InkConsumablesEUCHP1View : UserControl
    {
        public InkConsumablesEUCHP1View()
        {
            InitializeComponent();
        }
    }
}
