/*
 * Stateless third ink page for US-region countries ca and br.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesUSP3ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesUSP3ViewModel()
        {
        }
    }
}
