using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: the driver ranking setting, with the settings page and the FAQ (IPPConfirmDialogViewModel).
    /// </summary>
    public partial class IPPConfirmDialogView : Window
    {
        public IPPConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
