using System.Windows.Controls;

namespace EasySetup.App.View.Sub
{
    /// <summary>
    /// The start page: the UI language (SetupStartViewModel).
    /// </summary>
    public partial class SetupStartView : UserControl
    {
        public SetupStartView()
        {
            InitializeComponent();
        }
    }
}
