/*
 * Offers the benefit enrollment that fits the selected device and routes to the matching link,
 * BPSS or redirect step. GetListeningResult uses the device's capability and its existing services
 * to choose among three pages: a combined one-benefit page, a B+-only page or a subscription-only
 * page. It returns null when none applies. Initialize skips the view on null or on a failed
 * listener. Otherwise it checks the account link and token, then loads the page. Each page
 * callback sets nextViewID from the user's choice and isBocZaldenoLinked, then sets ViewState
 * Next. WriteLogWithExit closes the setup log only when the flow ends at SetupCompleteView.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    public class OneBenefitPageViewModel : WebViewLayoutViewModelBase
    {
        /// <summary>
        /// SetupCompleteView is the fallback whenever no callback result changes it. Initialize
        /// resets it on each entry.
        /// </summary>
        SubViewID nextViewID = SubViewID.SetupCompleteView;

        public OneBenefitPageViewModel(SetupInformationContainer container) :
            base(container, NavigationStepID.ServiceOffer)
        {
           
        }
        private BPlusSetUpService bPulsSetUpService;
        /// <summary>
        /// Filled in Initialize before the page source is set. All three page callbacks read it to
        /// choose a link step or a direct step.
        /// </summary>
        private bool isBocZaldenoLinked = false;

        public override SubViewID ViewID => SubViewID.OneBenefitPageView;
        public override SubViewID NextViewID => nextViewID;

        public override SubViewID BackViewID => SubViewID.Undefined;
        internal async override Task Initialize()
        {
            // The reset stops a choice made on an earlier visit from carrying into this one.
            nextViewID = SubViewID.SetupCompleteView;
            ViewState = ViewStateType.Waiting;

            AppLangID langID = SetupInformationContainer.SelectedLangID;
            string country = EnvironmentService.GetEnvironmentInfo().CountryCode;
            FoundDeviceInfo deviceInfo = SetupInformationContainer.SelectedDeviceInfo;

            BplusServiceSetupLogInformation.Instance.OnSetupStepStart(BplusServiceSetupLogInformation.LogSetupStep.Bplus); ;

            // Created on the first Initialize and reused after that. GetListeningResult relies on
            // this field being set before it is called.
            bPulsSetUpService = bPulsSetUpService ?? new BPlusSetUpService(deviceInfo, SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo));
            SetupService = bPulsSetUpService;

            SetupInformationContainer.ShouldShowServiceOfferStepAfterEnrolled = true;

            var listeningResult = await GetListeningResult(country, langID, deviceInfo);
            // A null result means the device offers no benefit that still needs enrollment. That
            // case and a failed listener both skip the view.
            if (listeningResult is null || listeningResult.State != ServiceListenState.Success)
            {
                SkipCommand.Execute(null);
                return;
            }

            DebugLog.WriteLog($"WebView: {ViewID}  CreateUrlAndStartListeningResult: " +
                       $"{listeningResult.Url}", DebugLog.LogTypeTrace);


            // The page loads only on the first attempt or a requested retry. Otherwise only the
            // callback registration is renewed.
            if (firstTry || isNeedRetry)
            {
                isNeedRetry = false;

                await InitializeWebView();
                // The callback may already have moved the view to Next during WebView
                // initialization. In that case loading is skipped.
                if (ViewState != ViewStateType.Next)
                {
                    try
                    {
                        if (!isNeedRetry)
                        {
                            // Must finish before the source is set, because the click callback
                            // reads isBocZaldenoLinked to choose between the link step and the
                            // enrollment step.
                            isBocZaldenoLinked = await SetupService.CheckBocZaldenoLink();
                            await bPulsSetUpService.CheckExistAccountToken();
                        }
                        DisplayTimeWathcer = BplusServiceSetupLogInformation.Instance.BenefitPageDisplayTime;
                        LoadTimeWathcer = BplusServiceSetupLogInformation.Instance.BenefitPageLoadingTime;

                        // The load timer starts just before navigation, so the logged loading time
                        // covers only the page load.
                        LoadTimeWathcer.StartTimeMeasure();
                        WebViewPage.Source = new Uri(listeningResult.Url);
                        
                    }
                    catch (Exception e)
                    {
                        // A malformed or null URL makes new Uri throw, and the view moves to
                        // Error.
                        DebugLog.WriteLog("Failed Create Uri (OneBenefitPageUrl): "+ e.Message, DebugLog.LogTypeCritical);
                        ViewState = ViewStateType.Error;
                    }

                }
            }
        }

        /// <summary>
        /// Picks the page from the capability and the device's ServicesList. Example: both benefits
        /// supported with neither service present gives the combined page. Both supported with
        /// Ecopro already present fails the first test and passes the second, which gives the
        /// B+-only page.
        /// </summary>
        private async Task<ListeningResult> GetListeningResult(string countryName, AppLangID langID, FoundDeviceInfo deviceInfo)
        {
            var serviceCapability = SetupInformationContainer.ServiceInfoManager.GetServiceCapability(deviceInfo);
            // The combined page is offered only when both benefits are supported and the device
            // has neither service yet.
            if (serviceCapability.IsSupportedEuBPlus && serviceCapability.IsSupportedEcoproBenefit &&
                    !deviceInfo.ServicesList.Contains(ServiceType.Bplus) && !deviceInfo.ServicesList.Contains(ServiceType.Ecopro))
            {
                DebugLog.WriteLog($"GetListeningResult: OneBenefit", DebugLog.LogTypeDebug);
                BplusServiceSetupLogInformation.Instance.BenefitTypeResult = BplusServiceSetupLogInformation.BenefitType.Multiple;
                return await bPulsSetUpService.GetOneBenefitPageUrlAsync((result) =>
                {
                    switch (result)
                    {
                        case OneBenefitSelectionResult.EnrollBplus:
                        case OneBenefitSelectionResult.EnrollSubscription:
                            isSucessed = true;
                            // EnrollBplus is logged as Bplus. EnrollSubscription is logged as
                            // ChargeService.
                            BplusServiceSetupLogInformation.Instance.ServiceTypeResult = result == OneBenefitSelectionResult.EnrollBplus ? BplusServiceSetupLogInformation.ServiceType.Bplus : BplusServiceSetupLogInformation.ServiceType.ChargeService;
                            // With an existing link, the link step is skipped. Bplus goes to the
                            // BPSS call and a subscription goes to the redirect view, both in the
                            // service-offer variant.
                            if (isBocZaldenoLinked)
                            {
                                SetupInformationContainer.isInSupplyBenefitFlow = true;
                                
                                if (result == OneBenefitSelectionResult.EnrollBplus)
                                {
                                    nextViewID = SubViewID.BpssApiCallViewForServiceOffer;
                                }
                                else if (result == OneBenefitSelectionResult.EnrollSubscription)
                                {
                                    nextViewID = SubViewID.RedirectViewForServiceOffer;
                                }

                                BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                            }
                            else
                            {
                                if (result == OneBenefitSelectionResult.EnrollBplus)
                                {
                                    nextViewID = SubViewID.BOCBOLLinkViewForBplusOnly;
                                }
                                else if (result == OneBenefitSelectionResult.EnrollSubscription)
                                {
                                    nextViewID = SubViewID.BOCBOLLinkViewForEcoproOnly;
                                }
                            }

                            break;
                        case OneBenefitSelectionResult.NotEnroll:
                            isSucessed = true;
                            nextViewID = SubViewID.SetupCompleteView;
                            break;
                        // An unrecognised choice marks the step Failed and leaves nextViewID as it
                        // was, normally SetupCompleteView.
                        case OneBenefitSelectionResult.Undefined:
                        default:
                            ChangeStepStatus(StepStatus.Failed);
                            DebugLog.WriteLog($"Failed GetOneBenefitPageUrlAsync: {result}", DebugLog.LogTypeCritical);
                            break;
                    }
                    ViewState = ViewStateType.Next;
                    return;
                }, countryName, langID);
            }
            else if (serviceCapability.IsSupportedEuBPlus && !deviceInfo.ServicesList.Contains(ServiceType.Bplus))
            {
                BplusServiceSetupLogInformation.Instance.BenefitTypeResult = BplusServiceSetupLogInformation.BenefitType.Single;
                DebugLog.WriteLog($"GetListeningResult: BplusOnly", DebugLog.LogTypeDebug);
                return await ((BPlusSetUpService)SetupService).GetBplusEnrollPageAsync((result) =>
                {
                    switch (result)
                    {
                        case BplusEnrollResult.Enroll:
                            BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                            isSucessed = true;
                            nextViewID = SubViewID.BpssApiCallViewForServiceOffer;

                            // Enroll defaults to the service-offer BPSS call. Without an existing
                            // link, the B+ link view comes first.
                            if (!isBocZaldenoLinked)
                            {
                                nextViewID = SubViewID.BOCBOLLinkViewForBplusOnly;
                            }
                            else
                            {
                                BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                            }

                            break;
                        case BplusEnrollResult.NotEnroll:
                            BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.Bplus;
                            isSucessed = true;
                            nextViewID = SubViewID.SetupCompleteView;
                            break;
                        case BplusEnrollResult.Undefined:
                        default:
                            nextViewID = SubViewID.SetupCompleteView;
                            DebugLog.WriteLog($"Failed GetBplusEnrollPageAsync: {result}", DebugLog.LogTypeCritical);
                            break;
                    }
                    ViewState = ViewStateType.Next;
                    return;
                }, countryName, langID);
            }
            else if (serviceCapability.IsSupportedEcoproBenefit && !deviceInfo.ServicesList.Contains(ServiceType.Ecopro))
            {
                BplusServiceSetupLogInformation.Instance.BenefitTypeResult = BplusServiceSetupLogInformation.BenefitType.Single;
                DebugLog.WriteLog($"SGetListeningResult: EcoproOnly", DebugLog.LogTypeDebug);
                return await ((BPlusSetUpService)SetupService).GetSubscriptionBenefitPageUrlAsync((result) =>
                {
                    switch (result)
                    {
                        case SubscriptionBenefitResult.Enroll:
                            BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.ChargeService;
                            isSucessed = true;

                            // Enroll defaults to the service-offer redirect. Without an existing
                            // link, the Ecopro link view comes first.
                            nextViewID = SubViewID.RedirectViewForServiceOffer;

                            if (!isBocZaldenoLinked)
                            {
                                nextViewID = SubViewID.BOCBOLLinkViewForEcoproOnly;
                            }
                            else
                            {
                                BplusServiceSetupLogInformation.Instance.SetBocZaldenoAlreadyLink();
                            }


                            break;
                        case SubscriptionBenefitResult.NotEnroll:
                            BplusServiceSetupLogInformation.Instance.ServiceTypeResult = BplusServiceSetupLogInformation.ServiceType.ChargeService;
                            isSucessed = true;
                            nextViewID = SubViewID.SetupCompleteView;

                            break;
                        case SubscriptionBenefitResult.Undefined:
                        default:
                            nextViewID = SubViewID.SetupCompleteView;
                            DebugLog.WriteLog($"Failed GetSubscriptionBenefitPageUrlAsync: {result}", DebugLog.LogTypeCritical);
                            break;
                    }
                    ViewState = ViewStateType.Next;
                    return;
                }, countryName, langID);
            }
            else
            {
                // No supported benefit is left to enroll, so Initialize treats null as skip.
                return null;
            }
        }
      
        internal async override Task WriteLogWithExit()
        {
            BplusServiceSetupLogInformation.Instance.SetZaldenoLoginCompleted(isSucessed);
            // Passed is recorded whenever any callback set isSucessed. Otherwise NoEvent is
            // recorded.
            BplusServiceSetupLogInformation.Instance.BenefitPageResult = isSucessed ? BplusServiceSetupLogInformation.ResultType.Passed : BplusServiceSetupLogInformation.ResultType.NoEvent;
            
            // Any other next view leaves the setup log open.
            if (nextViewID == SubViewID.SetupCompleteView)
            {
                await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(SetupInformationContainer.SelectedDeviceInfo, SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty);
            }
        }
       
    }
}
