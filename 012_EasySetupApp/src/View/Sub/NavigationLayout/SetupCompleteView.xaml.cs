/*
 * Code-behind for a WPF user control whose constructor builds the visual tree declared in markup
 * and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasySetup.App.View.Sub.NavigationLayout
{
    /// <summary>
    /// Interaction logic for SetupCompleteView.xaml
    /// </summary>
    public partial class SetupCompleteView : UserControl
    {
        public SetupCompleteView()
        {
            InitializeComponent();
        }
    }
}
