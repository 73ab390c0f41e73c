/*
 * Base for view models that appear in the step navigation panel. It builds the panel display
 * object for its step and lets the view set that step's status in the container's shared list.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public abstract class NavigationLayoutViewModelBase : SubViewModelBase
    {
        /// <summary>
        /// ナビゲーションパネルの表示情報
        /// </summary>
        public NavigationPanelDispObj NavigationPanelDispObj { get; }

        public NavigationLayoutViewModelBase(SetupInformationContainer container, NavigationStepID stepID) : base(container)
        {
            NavigationPanelDispObj = new NavigationPanelDispObj(container, stepID);
        }
        public void ChangeStepStatus(StepStatus stepStatus)
        {
            // Finds the entry whose IndividualID equals this view's StepID; if no entry matches,
            // the call changes nothing.
            var curr = this.SetupInformationContainer.NavigationTempItemDisps.Find(d => d.IndividualID == NavigationPanelDispObj.StepID);
            if (curr != null)
            {
                curr.StepStatus = stepStatus;
            }
        }
    }
}
