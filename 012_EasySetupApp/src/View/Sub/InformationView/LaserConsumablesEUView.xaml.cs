using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: laser consumables, with the consumables site link (LaserConsumablesEUViewModel).
    /// </summary>
    public partial class LaserConsumablesEUView : UserControl
    {
        public LaserConsumablesEUView()
        {
            InitializeComponent();
        }
    }
}
