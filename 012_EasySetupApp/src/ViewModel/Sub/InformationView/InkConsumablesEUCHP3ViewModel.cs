/*
 * Stateless third ink page for EU, CH and unlisted regions.
 */
namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesEUCHP3ViewModel : InformationContentViewModelBase
    {
        public InkConsumablesEUCHP3ViewModel()
        {
        }
    }
}
