using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: laser consumables, with the consumables site link (LaserConsumablesCommonViewModel).
    /// </summary>
    public partial class LaserConsumablesCommonView : UserControl
    {
        public LaserConsumablesCommonView()
        {
            InitializeComponent();
        }
    }
}
