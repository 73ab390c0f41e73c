using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: recommended ink (InkConsumablesJPP1ViewModel).
    /// </summary>
    public partial class InkConsumablesJPP1View : UserControl
    {
        public InkConsumablesJPP1View()
        {
            InitializeComponent();
        }
    }
}
