using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: the subscription offer, with its link (AFServiceP2ViewModel).
    /// </summary>
    public partial class AFServiceP2View : UserControl
    {
        public AFServiceP2View()
        {
            InitializeComponent();
        }
    }
}
