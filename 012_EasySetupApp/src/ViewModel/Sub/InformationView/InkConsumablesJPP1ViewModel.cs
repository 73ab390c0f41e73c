/*
 * Stateless first of the three ink pages shown in JP.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesJPP1ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesJPP1ViewModel()
        {
        }
    }
}
