/*
 * Stateless second ink page for EU, CH, unlisted regions, ca and br.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesEUCHUSP2ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesEUCHUSP2ViewModel()
        {
        }
    }
}
