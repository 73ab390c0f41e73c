/*
 * Code-behind for a WPF user control; its constructor loads the layout declared in XAML and adds
 * no state or handlers.
 */
using EasySetup.Core;
using System.Windows;
using System.Windows.Controls;

namespace EasySetup.App.View.Sub.InformationView
{
    /// <summary>
    /// Interaction logic for InkConsumablesGenuineP1View.xaml
    /// </summary>
    public partial class InkConsumablesGenuineP1View : UserControl
    {
        public InkConsumablesGenuineP1View()
        {
            InitializeComponent();
        }
    }
}
