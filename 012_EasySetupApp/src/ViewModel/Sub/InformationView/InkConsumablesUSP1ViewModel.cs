/*
 * Stateless first ink page for US-region countries ca and br.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesUSP1ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesUSP1ViewModel()
        {
        }
    }
}
