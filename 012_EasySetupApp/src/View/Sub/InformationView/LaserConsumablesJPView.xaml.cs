using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: laser consumables, with the consumables site link (LaserConsumablesJPViewModel).
    /// </summary>
    public partial class LaserConsumablesJPView : UserControl
    {
        public LaserConsumablesJPView()
        {
            InitializeComponent();
        }
    }
}
