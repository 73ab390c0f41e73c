/*
 * Stateless first ink page for EU, CH and unlisted regions.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesEUCHP1ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesEUCHP1ViewModel()
        {
        }
    }
}
