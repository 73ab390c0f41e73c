using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: the creative center, with its link (CreativeCenterP1ViewModel).
    /// </summary>
    public partial class CreativeCenterP1View : UserControl
    {
        public CreativeCenterP1View()
        {
            InitializeComponent();
        }
    }
}
