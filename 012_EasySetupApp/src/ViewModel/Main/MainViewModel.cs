/*
 * Runs the setup wizard's main window by keeping one current step view model and moving between
 * steps. At construction it builds one sub view model per ID in a fixed list, all sharing one
 * SetupInformationContainer. It registers them in the SubViewModelContainer singleton, hooks their
 * transition buttons and self-transition events, and then shows the start view. Five relay
 * commands pass clicks to the current sub view model; when it answers Normal, the button's type
 * decides whether to go back, go next, retry or close the main window. On window closing, once
 * past the start and EULA views and with sending agreed, it writes the exit page to several logs
 * and forces an upload.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.App.ViewModel.Sub;
using EasySetup.App.ViewModel.Sub.NavigationLayout;
using EasySetup.Core.Log;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace EasySetup.App.ViewModel.Main
{
    /// <summary>
    /// アプリケーションのメイン画面を構成するViewModelクラス。
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Binding Member

        /// <summary>
        /// Backing field for the step now on screen. It stays null until InitializeSubViewModels
        /// ends by moving to SetupStartView, so anything that reads it before then gets null.
        /// </summary>
        SubViewModelBase currentSubViewModel = null;
        /// <summary>
        /// The setter re-queries all five commands because their CanExecute predicates read the
        /// buttons of whichever sub view model is current. Without this, controls would keep the
        /// enabled state of the previous step. Assigning the same instance again does nothing, so
        /// no events are raised.
        /// </summary>
        public SubViewModelBase CurrentSubViewModel
        {
            get { return currentSubViewModel; }
            set
            {
                if (currentSubViewModel != value)
                {
                    currentSubViewModel = value;
                    RaisePropertyChanged(() => CurrentSubViewModel);
                    RTrans1ButtonCommand.RaiseCanExecuteChanged();
                    RTrans2ButtonCommand.RaiseCanExecuteChanged();
                    RTrans3ButtonCommand.RaiseCanExecuteChanged();
                    LTrans1ButtonCommand.RaiseCanExecuteChanged();
                    LTrans2ButtonCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The command is created on first get and cached, so bindings and RaiseCanExecuteChanged
        /// calls reach one instance. CanExecute is true only when the current view's RTrans1Button
        /// exists and is both visible and enabled; a null view or button gives false.
        /// </summary>
        RelayCommand rTrans1ButtonCommand = null;
        public RelayCommand RTrans1ButtonCommand
        {
            get
            {
                // The action is an async lambda, so Execute returns at the first await and any
                // transition happens later, when the sub view model's handler completes.
                return rTrans1ButtonCommand ?? (rTrans1ButtonCommand = new RelayCommand(async () =>
                {
                    if (CurrentSubViewModel != null)
                    {
                        // The sub view model handles the click first. Only a Normal result leads
                        // to navigation by the button's type; any other result leaves the current
                        // view as it is. CurrentSubViewModel is read again after the await, so the
                        // button type comes from whichever view is current at that moment.
                        if (await CurrentSubViewModel.OnRTrans1ButtonClickCommand() == TransitionActionType.Normal)
                            OnTransitionButtonCommand(CurrentSubViewModel.RTrans1Button.ButtonType);
                    }
                }, () => CurrentSubViewModel?.RTrans1Button?.IsVisible == true && CurrentSubViewModel?.RTrans1Button?.IsEnabled == true));
            }
        }

        /// <summary>
        /// Same pattern as RTrans1ButtonCommand, bound to the current view's RTrans2Button and its
        /// click handler.
        /// </summary>
        RelayCommand rTrans2ButtonCommand = null;
        public RelayCommand RTrans2ButtonCommand
        {
            get
            {
                return rTrans2ButtonCommand ?? (rTrans2ButtonCommand = new RelayCommand(async () =>
                {
                    if (CurrentSubViewModel != null)
                    {
                        if (await CurrentSubViewModel.OnRTrans2ButtonClickCommand() == TransitionActionType.Normal)
                            OnTransitionButtonCommand(CurrentSubViewModel.RTrans2Button.ButtonType);
                    }
                }, () => CurrentSubViewModel?.RTrans2Button?.IsVisible == true && CurrentSubViewModel?.RTrans2Button?.IsEnabled == true));
            }
        }

        /// <summary>
        /// Same pattern as RTrans1ButtonCommand, bound to the current view's RTrans3Button and its
        /// click handler.
        /// </summary>
        RelayCommand rTrans3ButtonCommand = null;
        public RelayCommand RTrans3ButtonCommand
        {
            get
            {
                return rTrans3ButtonCommand ?? (rTrans3ButtonCommand = new RelayCommand(async () =>
                {
                    if (CurrentSubViewModel != null)
                    {
                        if (await CurrentSubViewModel.OnRTrans3ButtonClickCommand() == TransitionActionType.Normal)
                            OnTransitionButtonCommand(CurrentSubViewModel.RTrans3Button.ButtonType);
                    }
                }, () => CurrentSubViewModel?.RTrans3Button?.IsVisible == true && CurrentSubViewModel?.RTrans3Button?.IsEnabled == true));
            }
        }

        /// <summary>
        /// Same pattern as RTrans1ButtonCommand, bound to the left-side LTrans1Button and its click
        /// handler.
        /// </summary>
        RelayCommand lTrans1ButtonCommand = null;
        public RelayCommand LTrans1ButtonCommand
        {
            get
            {
                return lTrans1ButtonCommand ?? (lTrans1ButtonCommand = new RelayCommand(async () =>
                {
                    if (CurrentSubViewModel != null)
                    {
                        if (await CurrentSubViewModel.OnLTrans1ButtonClickCommand() == TransitionActionType.Normal)
                            OnTransitionButtonCommand(CurrentSubViewModel.LTrans1Button.ButtonType);
                    }
                }, () => CurrentSubViewModel?.LTrans1Button?.IsVisible == true && CurrentSubViewModel?.LTrans1Button?.IsEnabled == true));
            }
        }

        /// <summary>
        /// Same pattern as RTrans1ButtonCommand, bound to the left-side LTrans2Button and its click
        /// handler.
        /// </summary>
        RelayCommand lTrans2ButtonCommand = null;
        public RelayCommand LTrans2ButtonCommand
        {
            get
            {
                return lTrans2ButtonCommand ?? (lTrans2ButtonCommand = new RelayCommand(async () =>
                {
                    if (CurrentSubViewModel != null)
                    {
                        if (await CurrentSubViewModel.OnLTrans2ButtonClickCommand() == TransitionActionType.Normal)
                            OnTransitionButtonCommand(CurrentSubViewModel.LTrans2Button.ButtonType);
                    }
                }, () => CurrentSubViewModel?.LTrans2Button?.IsVisible == true && CurrentSubViewModel?.LTrans2Button?.IsEnabled == true));
            }
        }

        #endregion //Binding Member

        /// <summary>
        /// Sets the order in which sub view models are built and registered. Navigation does not
        /// follow this order; it follows each view's BackViewID and NextViewID. An ID with no case
        /// in InitializeSubViewModels gets no view model, so moving to it leaves the screen
        /// unchanged.
        /// </summary>
        private readonly List<SubViewID> SubViewIDList = new List<SubViewID>
        {
            SubViewID.SetupStartView,
            SubViewID.EULAView,
            SubViewID.ModelInformationServerView,
            SubViewID.SelectModelView,
            SubViewID.PackageInformationServerView,
            SubViewID.SelectInterfaceView,
            SubViewID.PreDeviceSearchView,
            SubViewID.ConnectGuidanceView,
            SubViewID.SelectDeviceView,
            SubViewID.SetAdminPasswordView,
            SubViewID.InitialSetupGuidanceView,
            SubViewID.SelectSoftwareView,
            SubViewID.DownloadAndInstallView,
            SubViewID.SetupCompleteView,
            SubViewID.SelectDownloadDirectoryView,
            SubViewID.DownloadView,
            SubViewID.BenefitView,
            SubViewID.BOCBOLLinkView,
            SubViewID.ZALDENOLoginView,
            SubViewID.RedirectView,
            SubViewID.PreZALDENOLginView,
            SubViewID.BplusEnrollView,
            SubViewID.BPlusBOCBOLLinkView,
            SubViewID.BpssApiCallView,
            SubViewID.BpssApiResultView,
            SubViewID.SupplyBenefitView,
            SubViewID.ZALDENOLoginWebView,
            SubViewID.OneBenefitPageView,
            SubViewID.BOCBOLLinkViewForBplusOnly,
            SubViewID.BOCBOLLinkViewForEcoproOnly,
            SubViewID.RedirectViewForServiceOffer,
            SubViewID.BpssApiCallViewForServiceOffer,
            SubViewID.BpssApiResultViewForServiceOffer
        };

        /// <summary>
        /// A single instance is passed to every sub view model, so choices made in one step, such
        /// as the selected product or device, are seen by later steps and by OnWindowClosing.
        /// </summary>
        public SetupInformationContainer SetupInformationContainer { get; } = new SetupInformationContainer();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainViewModel()
        {
            // All sub view models are built synchronously here, so once the constructor returns
            // the start view is current, provided it was registered.
            Initialize();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~MainViewModel()
        {
            // The finalizer detaches this instance's handlers from every view model in the shared
            // singleton container, mirroring the subscriptions made in InitializeSubViewModels.
            // Null entries are skipped.
            foreach (var subContaienr in SubViewModelContainer.Instance.Container)
            {
                if (subContaienr.Value != null)
                {
                    subContaienr.Value.RTrans1Button.PropertyChanged -= OnTransitionButtonPropertyChanged;
                    subContaienr.Value.RTrans2Button.PropertyChanged -= OnTransitionButtonPropertyChanged;
                    subContaienr.Value.RTrans3Button.PropertyChanged -= OnTransitionButtonPropertyChanged;
                    subContaienr.Value.LTrans1Button.PropertyChanged -= OnTransitionButtonPropertyChanged;
                    subContaienr.Value.LTrans2Button.PropertyChanged -= OnTransitionButtonPropertyChanged;
                    subContaienr.Value.TransitionWithoutUserOperationEvent -= OnTransitionWithoutUserOperation;
                }
            }
        }

        /// <summary>
        /// Wraps the single setup step so the constructor has one entry point.
        /// </summary>
        private void Initialize()
        {
            InitializeSubViewModels();
        }

        /// <summary>
        /// Builds, wires and registers each step's view model, then selects the first step.
        /// </summary>
        private void InitializeSubViewModels()
        {
            foreach (var subViewID in SubViewIDList)
            {
                // Starts as null on each pass so that an ID with no matching case leaves nothing
                // to register.
                SubViewModelBase subViewModel = null;
                // Several IDs use the same class with a different NavigationStepID. For example,
                // BpssApiCallViewModel is built with CreateAccount for BpssApiCallView and with
                // ServiceOffer for BpssApiCallViewForServiceOffer. These are separate instances,
                // one for each ID.
                switch (subViewID)
                {
                    case SubViewID.SelectModelView:
                        subViewModel = new SelectModelViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.DownloadView:
                        subViewModel = new DownloadViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SetupStartView:
                        subViewModel = new SetupStartViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.EULAView:
                        subViewModel = new EULAViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.ModelInformationServerView:
                        subViewModel = new ModelInformationServerViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SelectDownloadDirectoryView:
                        subViewModel = new SelectDownloadDirectoryViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.PackageInformationServerView:
                        subViewModel = new PackageInformationServerViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SelectInterfaceView:
                        // The NavigationLayout classes are named with their full namespace, while
                        // the earlier ones are resolved through the using directives.
                        subViewModel = new Sub.NavigationLayout.SelectInterfaceViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.PreDeviceSearchView:
                        subViewModel = new Sub.NavigationLayout.PreDeviceSearchViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SelectDeviceView:
                        subViewModel = new Sub.NavigationLayout.SelectDeviceViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SetAdminPasswordView:
                        subViewModel = new Sub.NavigationLayout.SetAdminPasswordViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.InitialSetupGuidanceView:
                        subViewModel = new Sub.NavigationLayout.InitialSetupGuidanceViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SelectSoftwareView:
                        subViewModel = new Sub.NavigationLayout.SelectSoftwareViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.DownloadAndInstallView:
                        subViewModel = new Sub.NavigationLayout.DownloadAndInstallViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.SetupCompleteView:
                        subViewModel = new Sub.NavigationLayout.SetupCompleteViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.ConnectGuidanceView:
                        subViewModel = new Sub.NavigationLayout.ConnectGuidanceViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.BenefitView:
                        subViewModel = new BenefitViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.BOCBOLLinkView:
                        // The NavigationStepID passed here is Subscription, while the Ecopro-only
                        // entry further down builds the same class with ServiceOffer.
                        subViewModel = new BOCBOLLinkViewModel(SetupInformationContainer, NavigationStepID.Subscription);
                        break;
                    case SubViewID.BPlusBOCBOLLinkView:
                        subViewModel = new BPlusBOCBOLLinkViewModel(SetupInformationContainer, NavigationStepID.CreateAccount);
                        break;
                    case SubViewID.ZALDENOLoginView:
                        subViewModel = new ZALDENOLoginViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.RedirectView:
                        subViewModel = new RedirectViewModel(SetupInformationContainer, NavigationStepID.Subscription);
                        break;
                    case SubViewID.PreZALDENOLginView:
                        subViewModel = new PreZALDENOLoginViewModel(SetupInformationContainer, NavigationStepID.RendatixOnline);
                        break;
                    case SubViewID.BplusEnrollView:
                        subViewModel = new BPlusEnrollViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.BpssApiCallView:
                        subViewModel = new BpssApiCallViewModel(SetupInformationContainer, NavigationStepID.CreateAccount);
                        break;
                    case SubViewID.BpssApiResultView:
                        subViewModel = new BpssApiCallResultViewModel(SetupInformationContainer, NavigationStepID.CreateAccount);
                        break;
                    case SubViewID.SupplyBenefitView:
                        subViewModel = new SupplyBenefitViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.OneBenefitPageView:
                        subViewModel = new OneBenefitPageViewModel(SetupInformationContainer);
                        break;
                    case SubViewID.ZALDENOLoginWebView:
                        subViewModel = new ZALDENOLoginWebViewModel(SetupInformationContainer);
                        break;

                    case SubViewID.BpssApiCallViewForServiceOffer:
                        subViewModel = new BpssApiCallViewModel(SetupInformationContainer, NavigationStepID.ServiceOffer);
                        break;
                    case SubViewID.BpssApiResultViewForServiceOffer:
                        subViewModel = new BpssApiCallResultViewModel(SetupInformationContainer, NavigationStepID.ServiceOffer);
                        break;
                    case SubViewID.RedirectViewForServiceOffer:
                        subViewModel = new RedirectViewModel(SetupInformationContainer, NavigationStepID.ServiceOffer);
                        break;
                    case SubViewID.BOCBOLLinkViewForBplusOnly:
                        subViewModel = new BPlusBOCBOLLinkViewModel(SetupInformationContainer, NavigationStepID.ServiceOffer);
                        break;
                    case SubViewID.BOCBOLLinkViewForEcoproOnly:
                        subViewModel = new BOCBOLLinkViewModel(SetupInformationContainer, NavigationStepID.ServiceOffer);
                        break;
                }
                // Null here only when the switch had no case for the ID.
                if (subViewModel != null)
                {
                    // Any property change on any transition button re-queries all commands, so a
                    // step that hides or disables a button while it is on screen updates the bound
                    // controls at once.
                    subViewModel.RTrans1Button.PropertyChanged += OnTransitionButtonPropertyChanged;
                    subViewModel.RTrans2Button.PropertyChanged += OnTransitionButtonPropertyChanged;
                    subViewModel.RTrans3Button.PropertyChanged += OnTransitionButtonPropertyChanged;
                    subViewModel.LTrans1Button.PropertyChanged += OnTransitionButtonPropertyChanged;
                    subViewModel.LTrans2Button.PropertyChanged += OnTransitionButtonPropertyChanged;
                    // Lets a step request a transition without a click. The request goes through
                    // the same OnTransitionButtonCommand mapping as a click.
                    subViewModel.TransitionWithoutUserOperationEvent += OnTransitionWithoutUserOperation;
                    // Registration in the singleton is what MoveToTargetSubView looks up, so a
                    // view model that is not added here can never become current.
                    SubViewModelContainer.Instance.Container.Add(subViewID, subViewModel);
                }
            }
            // Runs only after the loop, because the lookup needs the container already filled.
            MoveToTargetSubView(SubViewID.SetupStartView);
        }

        /// <summary>
        /// Re-queries all five commands whatever the sender or property, instead of working out
        /// which button changed.
        /// </summary>
        private void OnTransitionButtonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RTrans1ButtonCommand.RaiseCanExecuteChanged();
            RTrans2ButtonCommand.RaiseCanExecuteChanged();
            RTrans3ButtonCommand.RaiseCanExecuteChanged();
            LTrans1ButtonCommand.RaiseCanExecuteChanged();
            LTrans2ButtonCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Skips the step's own click handler and goes straight to the transition for the button
        /// type in the event arguments.
        /// </summary>
        private void OnTransitionWithoutUserOperation(object sender, TransitionEventArgs e)
        {
            OnTransitionButtonCommand(e.TransitionButtonType);
        }

        /// <summary>
        /// Maps a button type to an action. Back moves to BackViewID. Next and
        /// ServiceRegistrationCancel both move to NextViewID. Close, Cancel, NextToInstallation and
        /// Exit close the main window. Retry calls the step's retry handler and stays on the same
        /// view. Any other type does nothing. A current view must already be set.
        /// </summary>
        private void OnTransitionButtonCommand(TransitionButtonDispObj.TransitionButtonType transitionButtonType)
        {
            switch (transitionButtonType)
            {
                case TransitionButtonDispObj.TransitionButtonType.Back:
                    MoveToTargetSubView(CurrentSubViewModel.BackViewID);
                    break;
                case TransitionButtonDispObj.TransitionButtonType.Next:
                    MoveToTargetSubView(CurrentSubViewModel.NextViewID);
                    break;
                case TransitionButtonDispObj.TransitionButtonType.ServiceRegistrationCancel:
                    MoveToTargetSubView(CurrentSubViewModel.NextViewID);
                    break;
                case TransitionButtonDispObj.TransitionButtonType.Close:
                case TransitionButtonDispObj.TransitionButtonType.Cancel:
                case TransitionButtonDispObj.TransitionButtonType.NextToInstallation:
                case TransitionButtonDispObj.TransitionButtonType.Exit:
                    // Closing the main window ends the wizard; any per-page logging on exit is
                    // handled in OnWindowClosing.
                    Application.Current.MainWindow.Close();
                    break;
                case TransitionButtonDispObj.TransitionButtonType.Retry:
                    // Uses the backing field, which holds the same object as CurrentSubViewModel.
                    currentSubViewModel.OnReTryButtonClick();
                    break;
            }
        }

        /// <summary>
        /// Looks up the target in the singleton container. An unknown ID or a null entry leaves the
        /// current view unchanged. Moving to the view that is already current raises nothing,
        /// because the setter compares first.
        /// </summary>
        private void MoveToTargetSubView(SubViewID subView)
        {
            if (SubViewModelContainer.Instance.Container.TryGetValue(subView, out var newSubViewModel))
            {
                if (newSubViewModel != null)
                {
                    CurrentSubViewModel = newSubViewModel;
                }
            }
        }

        /// <summary>
        /// ウィンドウが閉じる際に実行する処理
        /// </summary>
        /// <param name="e">リスナーのハンドラから渡されるイベントの情報を保持するオブジェクト</param>
        /// <returns>なし</returns>
        public async Task OnWindowClosing(CancelEventArgs e)
        {
            //EULAの同意を得ない場合、設定ファイルの作成、送信がされない
            if (CurrentSubViewModel.ViewID != SubViewID.SetupStartView && CurrentSubViewModel.ViewID != SubViewID.EULAView
                && SetupInformationContainer.SendInformationAgreed)
            {
                // Filled in after the switch from the current view's ID.
                string pageName;

                // Records how the user left the page. Hardware-setup steps get a Close result in
                // HWSetupLogInformation. DownloadView writes the selected model. SetupCompleteView
                // marks the ending view as Pass and writes model, device and software details.
                // Views with no case go straight to the shared log writes below.
                switch (CurrentSubViewModel.ViewID)
                {
                    case SubViewID.SelectModelView:
                        HWSetupLogInformation.Instance.SelectModelResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.DownloadView:
                        // The null-conditional check means no model information is written when no
                        // product was chosen.
                        if (SetupInformationContainer?.SelectedProduct != null)
                        {
                            await UserLog.WriteModelInformation(SetupInformationContainer.SelectedProduct.Product);
                        }
                        break;
                    case SubViewID.SelectInterfaceView:
                        HWSetupLogInformation.Instance.SelectInterfaceResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.PreDeviceSearchView:
                        HWSetupLogInformation.Instance.PreDeviceSearchResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.ConnectGuidanceView:
                        HWSetupLogInformation.Instance.ConnectGuidanceResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.SelectDeviceView:
                        HWSetupLogInformation.Instance.SelectDeviceResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.SetAdminPasswordView:
                        HWSetupLogInformation.Instance.SetAdminPasswordResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.InitialSetupGuidanceView:
                        HWSetupLogInformation.Instance.InitialSetupGuidanceResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.SelectSoftwareView:
                        HWSetupLogInformation.Instance.SelectSoftwareResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.DownloadAndInstallView:
                        HWSetupLogInformation.Instance.DownloadAndInstallResult = HWSetupLogInformation.ResultType.Close;
                        break;
                    case SubViewID.SetupCompleteView:
                        // Reaching the completion page counts as a pass, not a close, unlike the
                        // hardware steps above.
                        SectionSetupLogInformation.Instance.EndingViewResult = SectionSetupLogInformation.ResultType.Pass;
                        if (SetupInformationContainer?.SelectedProduct != null)
                        {
                            await UserLog.WriteModelInformation(SetupInformationContainer.SelectedProduct.Product);
                        }

                        if (SetupInformationContainer?.SelectedDeviceInfo != null)
                        {
                            await UserLog.WriteDeviceInformation(SetupInformationContainer.SelectedDeviceInfo);
                        }

                        // Written without a null check, even when no product or device was
                        // selected.
                        await UserLog.WriteSoftwareInformation(SetupInformationContainer.InstallType, SetupInformationContainer.PackageControlContainer);
                        break;
                }

                // The enum member name serves as the page name; for example SelectDeviceView gives
                // "SelectDeviceView".
                pageName = CurrentSubViewModel.ViewID.ToString();
                // Missing product or device data gives empty strings, so the log writers always
                // receive non-null names.
                string modelName = SetupInformationContainer?.SelectedProduct?.Product?.Name ?? string.Empty;
                string deviceName = SetupInformationContainer?.SelectedDeviceInfo?.ModelNameWithoutVendorName ?? string.Empty;
                // The general setup log is written first and receives the page name, model and
                // device.
                await SetupLogInformation.Instance.WriteSetupLog(pageName, modelName, deviceName);

                // The section log is written after the switch, so an EndingViewResult of Pass set
                // for SetupCompleteView is already in place.
                await SectionSetupLogInformation.Instance.WriteSetupLog(modelName);

                // The hardware log is written after the switch for the same reason: it must come
                // after any Close result set above.
                await HWSetupLogInformation.Instance.WriteSetupLog(modelName, deviceName);

                // The account login log is written only when either the B-plus service or the
                // service offer is supported for this setup.
                if (SetupInformationContainer.ServiceInfoManager.IsBPlusServiceSupported() ||
                    SetupInformationContainer.ServiceInfoManager.IsServiceOfferSupported())
                {
                    await BplusServiceSetupLogInformation.Instance.WriteAccountLoginLog(modelName);
                }

                // The upload runs last, after every log write above has been awaited. Nothing in
                // this method sets e.Cancel, so the window close itself goes ahead.
                await UserLog.ForceUpload();
            }
        }
    }
}
