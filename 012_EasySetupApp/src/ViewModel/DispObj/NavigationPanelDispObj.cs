/*
 * Builds the list of navigation steps shown for one screen and exposes the selected device's icon
 * path and model name from the shared setup container. The list starts with one item per step
 * value except Undefined. Each item carries the status recorded in the container's temporary
 * items, or Completed when none is recorded. Optional steps are then removed according to service
 * checks and container flags. The same build runs in the constructor and again when the view's
 * loaded command fires, so container changes made before display are picked up.
 */
using EasySetup.Core.DeviceSearching;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EasySetup.App.ViewModel.DispObj
{
    public class NavigationPanelDispObj : ObservableObject
    {
        private RelayCommand viewLoadedCommand;
        private NavigationStepID stepID;
        public NavigationPanelDispObj(SetupInformationContainer container, NavigationStepID stepID)
        {
            this.Container = container;
            this.NavigationItemList = new ObservableCollection<NavigationItemDispObj>();
            this.stepID = stepID;
            this.SetNavigationItemList(this.stepID);
        }

        public SetupInformationContainer Container { get; }

        /// <summary>
        /// Both read through the container on each access and raise no change notification here.
        /// ModelName needs a selected product to be set.
        /// </summary>
        public string DeviceIconImagePath
        {
            get
            {
                return this.Container.DeviceIconDispObj.DeviceIconImagePath;
            }
        }

        public string ModelName
        {
            get
            {
                return this.Container.SelectedProduct.Product.Name;
            }
        }

        public RelayCommand ViewLoadedCommand =>
            this.viewLoadedCommand ?? (this.viewLoadedCommand = new RelayCommand(() =>
            {
                this.SetNavigationItemList(this.stepID);
            }));

        public ObservableCollection<NavigationItemDispObj> NavigationItemList { get; }

        public NavigationStepID StepID => this.stepID;

        private void SetNavigationItemList(NavigationStepID stepID)
        {
            this.NavigationItemList.Clear();
            // Enum.GetValues returns values in ascending order of their underlying numbers, so the
            // bar follows the same ordering NavigationItemDispObj uses to decide status.
            foreach (var enumValue in Enum.GetValues(typeof(NavigationStepID)))
            {
                if ((NavigationStepID)enumValue != NavigationStepID.Undefined)
                {
                    // If several temporary items match the step, the first match supplies the
                    // status.
                    var temp = this.Container.NavigationTempItemDisps
                        .Find(d => d.IndividualID == (NavigationStepID)enumValue);
                    if (temp != null)
                    {
                        this.NavigationItemList.Add(new NavigationItemDispObj((NavigationStepID)enumValue, stepID, temp.StepStatus));
                    }
                    else
                    {
                        this.NavigationItemList.Add(new NavigationItemDispObj((NavigationStepID)enumValue, stepID, StepStatus.Completed));
                    }
                }
            }

            var serviceInfoManager = this.Container.ServiceInfoManager;

            // Once a device is selected, the checks are specific to that device. Before that, the
            // general support checks decide.
            var shouldShowSubscription = this.Container.SelectedDeviceInfo != null
                    ? serviceInfoManager.ShouldBenefitServiceSetup(this.Container.SelectedDeviceInfo)
                    : serviceInfoManager.IsServiceSupported();

            bool shouldShowOnline = serviceInfoManager.IsZALDENOWebviewLoginSupported() 
                && string.IsNullOrEmpty(this.Container.zaldeNoToken);
            bool shouldShowCreateAccount = this.Container.SelectedDeviceInfo != null
                    ? serviceInfoManager.ShouldBPlusServiceSetup(this.Container.SelectedDeviceInfo)
                    : serviceInfoManager.IsBPlusServiceSupported();
            bool shouldShowServiceOffer = this.Container.SelectedDeviceInfo != null
                    ? serviceInfoManager.ShouldServiceOfferSetup(this.Container.SelectedDeviceInfo)
                    : serviceInfoManager.IsServiceOfferSupported();

            // Subscription is removed when it is not supported, and also whenever the
            // service-offer check passes, even if subscription is supported.
            if (!shouldShowSubscription || shouldShowServiceOffer)
            {
                var sid = this.NavigationItemList?.FirstOrDefault(e => e.IndividualID == NavigationStepID.Subscription);
                if (sid != null)
                {
                    this.NavigationItemList.Remove(sid);
                }
            }
            
            // The online step stays if web-view login is supported and no token is stored yet, or
            // if the container flag asks to keep it.
            if (!shouldShowOnline && !this.Container.ShouldShowOnlineStep)
            {
                var zaldeno = this.NavigationItemList?.FirstOrDefault(e => e.IndividualID == NavigationStepID.RendatixOnline);
                if (zaldeno != null)
                {
                    this.NavigationItemList.Remove(zaldeno);
                }
            }

            // CreateAccount stays when its check passes or the after-account-created flag is set.
            // It is still removed whenever the service-offer check passes, even with that flag
            // set.
            if ((!shouldShowCreateAccount && !this.Container.ShouldShowCreateAccountStepAfterAccountCreated) || shouldShowServiceOffer)
            {
                var ca = this.NavigationItemList?.FirstOrDefault(e => e.IndividualID == NavigationStepID.CreateAccount);
                if (ca != null)
                {
                    this.NavigationItemList.Remove(ca);
                }
            }

            // ServiceOffer stays when its check passes or the after-enrolled flag is set.
            if (!shouldShowServiceOffer && !this.Container.ShouldShowServiceOfferStepAfterEnrolled)
            {
                var so = this.NavigationItemList?.FirstOrDefault(e => e.IndividualID == NavigationStepID.ServiceOffer);
                if (so != null)
                {
                    this.NavigationItemList.Remove(so);
                }
            }

            // The edge markers are set after all removals so they land on visible steps. An empty
            // list gets no markers.
            if (this.NavigationItemList?.FirstOrDefault() != null)
            {
                this.NavigationItemList.FirstOrDefault().IsFirstStep = true;
            }
            if (this.NavigationItemList?.LastOrDefault() != null)
            {
                this.NavigationItemList.LastOrDefault().IsLastStep = true;
            }
        }
    }
}
