using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: an error's title and message (ErrorDialogViewModel).
    /// </summary>
    public partial class ErrorDialogView : Window
    {
        public ErrorDialogView()
        {
            InitializeComponent();
        }
    }
}
