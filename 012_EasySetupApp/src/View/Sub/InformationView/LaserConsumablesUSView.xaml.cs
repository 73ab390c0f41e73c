using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: laser consumables, with the consumables site link (LaserConsumablesUSViewModel).
    /// </summary>
    public partial class LaserConsumablesUSView : UserControl
    {
        public LaserConsumablesUSView()
        {
            InitializeComponent();
        }
    }
}
