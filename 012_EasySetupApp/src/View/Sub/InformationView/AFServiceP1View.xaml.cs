using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: the subscription offer, with its link (AFServiceP1ViewModel).
    /// </summary>
    public partial class AFServiceP1View : UserControl
    {
        public AFServiceP1View()
        {
            InitializeComponent();
        }
    }
}
