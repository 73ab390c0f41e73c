using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: the creative center, with its link (CreativeCenterP2ViewModel).
    /// </summary>
    public partial class CreativeCenterP2View : UserControl
    {
        public CreativeCenterP2View()
        {
            InitializeComponent();
        }
    }
}
