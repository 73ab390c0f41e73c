using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The layout of every web-view page: the page's WebView2, a wait bar, and Retry, Skip and GoBack (the view models derived from WebViewLayoutViewModelBase).
    /// </summary>
    public partial class WebViewLayoutView : UserControl
    {
        public WebViewLayoutView()
        {
            InitializeComponent();
        }
    }
}
