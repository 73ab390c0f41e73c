using System.Windows;

namespace EasySetup.App.View.Dialog
{
    /// <summary>
    /// Dialog: switch the sending of the device's BOC log on or off (BocLogSwitchDialogViewModel).
    /// </summary>
    public partial class BocLogSwitchDialogView : Window
    {
        public BocLogSwitchDialogView()
        {
            InitializeComponent();
        }
    }
}
