using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The service's follow-up page, opened in the browser (RedirectViewModel).
    /// </summary>
    public partial class RedirectView : UserControl
    {
        public RedirectView()
        {
            InitializeComponent();
        }
    }
}
