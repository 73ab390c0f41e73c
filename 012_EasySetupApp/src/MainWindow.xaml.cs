using EasySetup.App.ViewModel.Main;
using System.ComponentModel;
using System.Windows;

namespace EasySetup.App
{
    /// <summary>
    /// The wizard's one window: the current page, its step bar and the five transition buttons.
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool closingStarted;
        private bool logsWritten;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        /// <summary>
        /// The first close is cancelled until the logs are written and uploaded; then the window
        /// closes.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            if (logsWritten)
            {
                base.OnClosing(e);
                return;
            }
            e.Cancel = true;
            if (closingStarted)
            {
                return;
            }
            closingStarted = true;
            await ((MainViewModel)DataContext).OnWindowClosing(e);
            logsWritten = true;
            Close();
        }
    }
}
