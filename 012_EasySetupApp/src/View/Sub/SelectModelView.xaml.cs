using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The model search: typed keyword, matching models with the typed part emphasised (SelectModelViewModel).
    /// </summary>
    public partial class SelectModelView : UserControl
    {
        public SelectModelView()
        {
            InitializeComponent();
        }
    }
}
