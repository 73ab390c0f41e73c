using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: confirm skipping the rest of the download (ConfirmSkipDownloadDialogViewModel).
    /// </summary>
    public partial class ConfirmSkipDownloadDialogView : Window
    {
        public ConfirmSkipDownloadDialogView()
        {
            InitializeComponent();
        }
    }
}
