using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The model-list request: waiting, or why it failed (ModelInformationServerViewModel).
    /// </summary>
    public partial class ModelInformationServerView : UserControl
    {
        public ModelInformationServerView()
        {
            InitializeComponent();
        }
    }
}
