/*
 * Stateless second ink page for US-region countries other than ca, br.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesGenuineP2ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesGenuineP2ViewModel()
        {
        }
    }
}
