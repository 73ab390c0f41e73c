/*
 * Stateless first ink page for US-region countries other than ca, br.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesGenuineP1ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesGenuineP1ViewModel()
        {
        }
    }
}
