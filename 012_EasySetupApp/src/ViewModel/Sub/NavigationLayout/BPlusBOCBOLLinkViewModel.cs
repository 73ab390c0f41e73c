/*
 * Same link view as BOCBOLLinkViewModel, but under its own view ID; the constructor sets the
 * inherited isBPlusFlow flag to true.
 */
using EasySetup.App.ViewModel.DispObj;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    internal class BPlusBOCBOLLinkViewModel : BOCBOLLinkViewModel
    {
        public override SubViewID ViewID { get; } = SubViewID.BPlusBOCBOLLinkView;

        public BPlusBOCBOLLinkViewModel(SetupInformationContainer container, NavigationStepID stepID) : base(container, stepID)
        {
            this.isBPlusFlow = true;
        }
    }
}
