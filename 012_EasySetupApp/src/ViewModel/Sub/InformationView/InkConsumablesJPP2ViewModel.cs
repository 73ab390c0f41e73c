/*
 * Stateless second of the three ink pages shown in JP.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesJPP2ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesJPP2ViewModel()
        {
        }
    }
}
