using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: a message with the caller's buttons, an optional support-site link and Open button (MessageDialogViewModel).
    /// </summary>
    public partial class MessageDialogView : Window
    {
        public MessageDialogView()
        {
            InitializeComponent();
        }
    }
}
