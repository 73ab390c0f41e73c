using System.Windows;
using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// The device's new administrator password, typed twice (SetAdminPasswordViewModel).
    /// </summary>
    public partial class SetAdminPasswordView : UserControl
    {
        public SetAdminPasswordView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox's Password can't be bound, so each change is handed to the view model's
        /// Password or ConfirmPassword.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            var name = box == password ? "Password" : "ConfirmPassword";
            DataContext?.GetType().GetProperty(name)?.SetValue(DataContext, box.Password);
        }
    }
}
