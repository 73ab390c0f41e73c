using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: laser consumables, with the consumables site link (LaserConsumablesCHViewModel).
    /// </summary>
    public partial class LaserConsumablesCHView : UserControl
    {
        public LaserConsumablesCHView()
        {
            InitializeComponent();
        }
    }
}
