using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: the four parts of an IPv4 address to search by unicast (InputIPAddressDialogViewModel).
    /// </summary>
    public partial class InputIPAddressDialogView : Window
    {
        public InputIPAddressDialogView()
        {
            InitializeComponent();
        }
    }
}
