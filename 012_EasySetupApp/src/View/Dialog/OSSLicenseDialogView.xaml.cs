using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: the open-source software this program uses and their licences (OSSLicenseDialogViewModel).
    /// </summary>
    public partial class OSSLicenseDialogView : Window
    {
        public OSSLicenseDialogView()
        {
            InitializeComponent();
        }
    }
}
