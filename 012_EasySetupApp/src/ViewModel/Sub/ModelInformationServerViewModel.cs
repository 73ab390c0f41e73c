/*
 * Fetches the supported-model list from the cooperation system server for the screen that follows
 * the EULA step. Loading the view, or pressing Retry, runs RequestToCooperationSystemServer, which
 * first checks whether the request reached the server and then checks the server's own error code,
 * mapping the pair onto ViewState. Each ViewState change refreshes the title and the Retry and
 * Back buttons. On success the product info is stored in the shared SetupInformationContainer and
 * a model name preset in the application settings is looked up in it. The view then moves on by
 * itself through TransitionWithoutUserOperationEvent, and NextViewID skips the model selection
 * screen when that preset model was found.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using GalaSoft.MvvmLight.Command;
using EasySetup.Core;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.SupportWebSite;

namespace EasySetup.App.ViewModel.Sub
{
    public class ModelInformationServerViewModel : SubViewModelBase
    {
        public override SubViewID ViewID => SubViewID.ModelInformationServerView;
        /// <summary>
        /// When a preset model was matched, the model selection screen is skipped by returning
        /// whatever that screen's view model would go to next. TransitionToNext sets
        /// SpecifyProductFound before it raises the transition event.
        /// </summary>
        public override SubViewID NextViewID
        {
            get
            {
                if (SetupInformationContainer.SpecifyProductFound)
                {
                    var specifyModelViewModel = SubViewModelContainer.Instance.Container[SubViewID.SelectModelView];
                    return specifyModelViewModel.NextViewID;
                }

                return SubViewID.SelectModelView;
            }
        }

        public override SubViewID BackViewID => SubViewID.EULAView;

        private ViewStateType viewState;

        /// <summary>
        /// A real change notifies both ViewState and ViewTitleName, because the title is derived
        /// from the state, and re-applies the Retry and Back button flags. Assigning the current
        /// value does nothing, so no notification or button update happens.
        /// </summary>
        public ViewStateType ViewState
        {
            get
            {
                return viewState;
            }

            set
            {
                if (viewState != value)
                {
                    viewState = value;
                    RaisePropertyChanged(() => ViewState);
                    RaisePropertyChanged(() => ViewTitleName);
                    RaiseTransitionButtonState();
                }
            }
        }

        public enum ViewStateType
        {
            Undefined,
            InquiringServer,
            ConnectionSuccess,
            ConnectionFailure,
            UnsupportedOS,
            UnsupportedRegion,
        }

        /// <summary>
        /// Undefined and ConnectionSuccess show no title. The setter is empty, so assignments
        /// through the base class are ignored.
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                switch (ViewState)
                {
                    case ViewStateType.InquiringServer:
                        {
                            return Resources.CONNECTING_SERVER_VIEW_TITLE;
                        }
                    case ViewStateType.ConnectionSuccess:
                        {
                            return string.Empty;
                        }
                    case ViewStateType.ConnectionFailure:
                        {
                            return Resources.FAILED_TO_CONNECT_SERVER_VIEW_TITLE;
                        }
                    case ViewStateType.UnsupportedOS:
                        {
                            return Resources.UNSUPPORTED_OS_VIEW_TITLE;
                        }
                    case ViewStateType.UnsupportedRegion:
                        {
                            return Resources.UNSUPPORTED_REGION_VIEW_TITLE;
                        }
                    default:
                        {
                            return string.Empty;
                        }
                }
            }

            protected set
            {
            }
        }



        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        /// <summary>
        /// Only LTrans1Button (Retry) and RTrans2Button (Back) have their visibility and enabled
        /// flags rewritten by RaiseTransitionButtonState; the other buttons keep the values given
        /// here.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Back, true, false);
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Next, true, false);

        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Retry, true, false);
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override bool IsWindowCloseEnabled { get => true; protected set { } }

        private RelayCommand viewLoadedCommand;
        /// <summary>
        /// The command is created on first access and cached, so the view binds to one instance.
        /// The async lambda is run as a fire-and-forget action, so the command returns before the
        /// server reply arrives.
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(async () =>
                {
                    await RequestToCooperationSystemServer();
                }, false));
            }
        }

        private RelayCommand supportLinkCommand;
        public RelayCommand SupportLinkCommand
        {
            get
            {
                return supportLinkCommand ?? (supportLinkCommand = new RelayCommand(() =>
                {
                    OpenSupportWebSiteService.Instance.OpenWebSite(null);
                }, false));
            }
        }

        /// <summary>
        /// Field initializers run before this body, so the button objects already exist here. The
        /// change from the default Undefined to InquiringServer runs RaiseTransitionButtonState,
        /// which leaves Retry shown but disabled and Back disabled.
        /// </summary>
        public ModelInformationServerViewModel(SetupInformationContainer container) : base(container)
        {
            ViewState = ViewStateType.InquiringServer;
        }

        /// <summary>
        /// This is the Retry handler. It re-runs the whole server request and returns Normal only
        /// after the request has finished, whatever state it ended in.
        /// </summary>
        public override async Task<TransitionActionType> OnLTrans1ButtonClickCommand()
        {
            await RequestToCooperationSystemServer();
            return TransitionActionType.Normal;
        }

        /// <summary>
        /// InquiringServer is set first, so a retry from ConnectionFailure disables Retry and Back
        /// while waiting. An unrecognised code at either level falls to Undefined, which shows no
        /// title and hides Retry and Back.
        /// </summary>
        private async Task RequestToCooperationSystemServer()
        {
            ViewState = ViewStateType.InquiringServer;

            var response = await GetProductInfo();

            switch (response.Error)
            {
                case SupportModelRequestError.None:
                {
                    switch (response.ProductInfo.Error)
                    {
                        case CooperationSystemServerError.None:
                        {
                            ViewState = ViewStateType.ConnectionSuccess;
                            // ProductInfo must be stored before TransitionToNext runs, because
                            // GetMatchedProductExpand searches
                            // SetupInformationContainer.ProductInfo.
                            SetupInformationContainer.ProductInfo = response.ProductInfo;
                            TransitionToNext();
                            break;
                        }
                        case CooperationSystemServerError.UnsupportedOS:
                        {
                            // Unsupported OS and unsupported region are end states:
                            // RaiseTransitionButtonState hides Retry and Back for them.
                            ViewState = ViewStateType.UnsupportedOS;
                            break;
                        }
                        case CooperationSystemServerError.UnsupportedRegion:
                        {
                            ViewState = ViewStateType.UnsupportedRegion;
                            break;
                        }
                        default:
                        {
                            ViewState = ViewStateType.Undefined;
                            break;
                        }
                    }

                    break;
                }
                case SupportModelRequestError.ConnectionFailure:
                {
                    ViewState = ViewStateType.ConnectionFailure;
                    break;
                }
                default:
                {
                    ViewState = ViewStateType.Undefined;
                    break;
                }
            }
        }

        private async Task<SupportModelRequestResult> GetProductInfo()
        {
            // A new request service is created on every call, so nothing carries over between
            // retries.
            var modelRequest = new SupportModelRequestService();
            var response = await modelRequest.GetSupportModelList();
            return response;
        }

        /// <summary>
        /// This reads the backing field, which the ViewState setter has just assigned. Only a
        /// connection failure enables both Retry and Back. While inquiring, both are shown but
        /// disabled, and every other state hides both.
        /// </summary>
        private void RaiseTransitionButtonState()
        {
            switch (viewState)
            {
                case ViewStateType.InquiringServer:
                {
                    LTrans1Button.IsVisible = true;
                    LTrans1Button.IsEnabled = false;
                    RTrans2Button.IsVisible = true;
                    RTrans2Button.IsEnabled = false;
                    break;
                }
                case ViewStateType.ConnectionFailure:
                {
                    LTrans1Button.IsVisible = true;
                    LTrans1Button.IsEnabled = true;
                    RTrans2Button.IsVisible = true;
                    RTrans2Button.IsEnabled = true;
                    break;
                }
                default:
                {
                    LTrans1Button.IsVisible = false;
                    LTrans1Button.IsEnabled = false;
                    RTrans2Button.IsVisible = false;
                    RTrans2Button.IsEnabled = false;
                    break;
                }
            }
        }

        /// <summary>
        /// The preset model name comes from the optional customize settings. A null anywhere in
        /// that chain, or an empty name, skips the lookup. The Next transition is raised whether or
        /// not a product matched; SpecifyProductFound then decides the route through NextViewID.
        /// </summary>
        private void TransitionToNext()
        {
            var specifyModelName = ApplicationService.Instance.Settings?.CustomizeInformation?.SpecifyModelName;
            if (!string.IsNullOrEmpty(specifyModelName))
            {
                var specifyProduct = GetMatchedProductExpand(specifyModelName);
                if (specifyProduct != null)
                {
                    SetupInformationContainer.SelectedProduct = specifyProduct;
                    SetupInformationContainer.SpecifyProductFound = true;
                }
            }

            TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
        }

        /// <summary>
        /// Searches countries, and the products within each, in list order and returns the first
        /// product whose DeviceList contains the name, ignoring case, so "ab-100" matches a device
        /// entry "AB-100". The matched product's Name is rewritten in place, which also changes the
        /// object held inside ProductInfo. The result carries that country's BaseURL and ManualURL,
        /// and the method returns null when nothing matches.
        /// </summary>
        private ProductExpand GetMatchedProductExpand(string specifyModelName)
        {
            foreach (var productCountry in SetupInformationContainer.ProductInfo.ProductInfoCountries)
            {
                foreach (var product in productCountry.ProductList)
                {
                    if (product.DeviceList.Any(e => string.Equals(e, specifyModelName, StringComparison.OrdinalIgnoreCase)))
                    {
                        product.Name = XMLSupportService.ReplaceSpecialCharacters(product.Name);
                        return new ProductExpand(product, productCountry.BaseURL, productCountry.ManualURL);
                    }
                }
            }

            return null;
        }
    }
}
