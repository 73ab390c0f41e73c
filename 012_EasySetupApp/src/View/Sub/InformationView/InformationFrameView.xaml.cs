using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// The information carousel shown during download and install: the current page through its DataTemplate (InformationFrameViewModel).
    /// </summary>
    public partial class InformationFrameView : UserControl
    {
        public InformationFrameView()
        {
            InitializeComponent();
        }
    }
}
