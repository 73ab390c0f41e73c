using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The licence page (EULAViewModel).
    /// </summary>
    public partial class EULAView : UserControl
    {
        public EULAView()
        {
            InitializeComponent();
        }
    }
}
