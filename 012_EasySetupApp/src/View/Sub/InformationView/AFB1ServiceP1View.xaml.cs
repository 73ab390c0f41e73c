using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Information page: the subscription offer, with its link (AFB1ServiceP1ViewModel).
    /// </summary>
    public partial class AFB1ServiceP1View : UserControl
    {
        public AFB1ServiceP1View()
        {
            InitializeComponent();
        }
    }
}
