/*
 * Describes one step in the setup navigation bar relative to the step currently shown: its
 * localized label, whether it is current, and a completion status. Steps are ordered by the
 * numeric values of the step enum. Steps before the current one report the stored status, while
 * the current and later steps report not completed. IsFirstStep and IsLastStep start false and are
 * set by the owner after the list is built.
 */
using EasySetup.App.Properties;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.App.ViewModel.DispObj
{
    public class NavigationItemDispObj
    {
        private StepStatus status;
        public NavigationItemDispObj(NavigationStepID individualID, NavigationStepID currentID, StepStatus status = StepStatus.Completed)
        {
            this.IndividualID = individualID;
            this.CurrentID = currentID;

            this.IsFirstStep = false;
            this.IsLastStep = false;

            // If the current step's value is greater than this step's, the passed status is kept.
            // If it is equal or smaller, NoCompleted is stored whatever was passed.
            this.status = (int)this.CurrentID > (int)this.IndividualID ? status : StepStatus.NoCompleted;
        }

        public NavigationStepID IndividualID { get; }
        public NavigationStepID CurrentID { get; }

        public StepStatus StepStatus
        {
            get
            {
                // The completion step counts as completed once it becomes current. This is the
                // only case where the current step reports anything other than NoCompleted.
                if (this.IndividualID==NavigationStepID.SetupCompleted
                    &&this.IndividualID==this.CurrentID)
                {
                    return StepStatus.Completed;
                }
                // The ordering is checked again on every read, so a status set for the current or
                // a later step is stored but not returned.
                return (int)this.CurrentID <= (int)this.IndividualID ? StepStatus.NoCompleted : this.status;
            }
            set
            {
                if (this.status != value)
                {
                    this.status = value;
                }
            }
        }

        public bool IsCurrentStep => this.IndividualID == this.CurrentID;

        public string DisplayName
        {
            get
            {
                switch (this.IndividualID)
                {
                    case NavigationStepID.SelectModel:
                        return Properties.Resources.SELECT_MODEL_STEP_MESSAGE;
                    case NavigationStepID.ConnectToMachine:
                        return Properties.Resources.CONNECT_TO_MACHINE_STEP_MESSAGE;
                    case NavigationStepID.InitialSetup:
                        return Properties.Resources.INITIAL_SETUP_STEP_MESSAGE;
                    case NavigationStepID.SelectSoftware:
                        return Properties.Resources.SELECT_SOFTWARE_STEP_MESSAGE;
                    case NavigationStepID.SoftwareInstall:
                        return Properties.Resources.SOFTWARE_INSTALL_STEP_MESSAGE;
                    case NavigationStepID.Subscription:
                        return Properties.Resources.SERVICE_SETUP_STEP_MESSAGE;
                    case NavigationStepID.SetupCompleted:
                        return Properties.Resources.SETUP_COMPLETED_STEP_MESSAGE;
                    case NavigationStepID.RendatixOnline:
                        return Properties.Resources.RENDATIX_ONLINE_STEP_MESSAGE;
                    case NavigationStepID.CreateAccount:
                        return Properties.Resources.CREATE_ACCOUNT_STEP_MESSAGE;
                    case NavigationStepID.ServiceOffer:
                        return Properties.Resources.SERVICE_OFFER_STEP_MESSAGE;
                    default:
                        // Steps without a listed label, such as Undefined, get a null label.
                        return null;
                }
            }
        }

        public bool IsFirstStep { get; set; }

        public bool IsLastStep { get; set; }
    }
}
