/*
 * Shows the outcome of the BPSS API call stored in the shared SetupInformationContainer and
 * chooses where setup goes next. When the view loads, ViewLoadedCommand does one of two things. It
 * may raise TransitionWithoutUserOperationEvent to skip ahead. Otherwise it reads the stored
 * result, sets the bound title, message and success flag, marks the navigation step Completed or
 * Failed, and writes the outcome to BplusServiceSetupLogInformation. Next is the only active
 * button and the window can't be closed. NextViewID picks the following view and also starts the
 * completion log.
 */
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.Log;
using System;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// BP連携サービス設定を確認するViewModel
    /// </summary>
    public class BpssApiCallResultViewModel : NavigationLayoutViewModelBase
    {
        #region Constants

        #endregion

        #region Private Members

        BpssApiResult bpssApiResult;

        string bpssApiResultImagePath;
        string bpssApiResultMessageContent;

        /// <summary>
        /// Backing field for IsSuccess. The command's local variable of the same name hides it, so
        /// it changes only through the property setter.
        /// </summary>
        bool isSuccess;

        #endregion

        #region Protected/Public Properties

        public override SubViewID ViewID
        {
            get { return SubViewID.BpssApiResultView; }
        }

        public override SubViewID NextViewID
        {
            get
            {
                var selectedDeviceInfo = SetupInformationContainer.SelectedDeviceInfo;

                // Default next view. It is replaced only when the service manager says the
                // selected device should go through benefit setup; IsSupplyBenefitViewSupported
                // then picks SupplyBenefitView over BenefitView.
                SubViewID nextId = SubViewID.SetupCompleteView;

                if (SetupInformationContainer.ServiceInfoManager.ShouldBenefitServiceSetup(SetupInformationContainer.SelectedDeviceInfo))
                {
                    nextId = SetupInformationContainer.ServiceInfoManager.IsSupplyBenefitViewSupported() ? SubViewID.SupplyBenefitView: SubViewID.BenefitView;
                }
                // Logs setup completion on a thread-pool task that isn't awaited, so the getter
                // returns at once and each read of NextViewID starts another log call. The product
                // name falls back to an empty string when no product is selected.
                _ = Task.Run(async () => await BplusServiceSetupLogInformation.Instance.OnSetupCompleted(SetupInformationContainer.SelectedDeviceInfo, SetupInformationContainer?.SelectedProduct?.Product.Name ?? string.Empty));
                return nextId;
            }
        }

        public override SubViewID BackViewID
        {
            get
            {
                // No back target is given, matching the lack of any Back button below.
                return SubViewID.Undefined;
            }
        }

        /// <summary>
        /// Starts as the success title and is overwritten by ViewLoadedCommand. The setter notifies
        /// bindings of ViewTitleName.
        /// </summary>
        private string viewwTitle = Properties.Resources.BPSS_RESULT_SUCCESS_TITLE;

        /// <summary>
        /// View Title Name
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                return viewwTitle;
            }
            protected set
            {
                viewwTitle = value;
                RaisePropertyChanged(() => ViewTitleName);
            }
        }

        public string BpssApiResultImagePath
        {
            get { return bpssApiResultImagePath; }
            set
            {
                if (bpssApiResultImagePath != value)
                {
                    bpssApiResultImagePath = value;
                    RaisePropertyChanged(() => BpssApiResultImagePath);
                }
            }
        }

        public string BpssApiResultMessageContent
        {
            get { return bpssApiResultMessageContent; }
            set
            {
                // Notifies only on a real change, so assigning the same text again raises no
                // PropertyChanged.
                if (bpssApiResultMessageContent != value)
                {
                    bpssApiResultMessageContent = value;
                    RaisePropertyChanged(() => BpssApiResultMessageContent);
                }
            }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            set
            {
                if (isSuccess != value)
                {
                    isSuccess = value;
                    RaisePropertyChanged(() => IsSuccess);
                }
            }
        }
        /// <summary>
        /// React whether window could be closed of force by user
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            // Always false, and the setter discards any value, so the user can't close the window
            // on this screen.
            get { return false; }
            protected set { }
        }

        #region "Button Property"
        /// <summary>
        /// Only RTrans3 gets a type (Next) and true flags; every other slot is Undefined with false
        /// flags.
        /// </summary>
        public override TransitionButtonDispObj RTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj RTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj RTrans3Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Next, true, true);

        public override TransitionButtonDispObj LTrans1Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override TransitionButtonDispObj LTrans2Button { get; }
            = new TransitionButtonDispObj(TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        #endregion

        #endregion

        #region Public Events

        /// <summary>
        /// Raised only from ViewLoadedCommand, with Next as the transition type, when the BPSS step
        /// is to be skipped.
        /// </summary>
        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BpssApiCallResultViewModel(SetupInformationContainer container, NavigationStepID stepID)
            : base(container, stepID)
        {
        }
        #endregion

        #region Public Methods
        private GalaSoft.MvvmLight.CommandWpf.RelayCommand viewLoadedCommand;
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? (viewLoadedCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
                {
                    // When skipping, the event is raised and nothing else runs, so the title,
                    // message, IsSuccess, step status and log fields keep their earlier values.
                    if (SetupInformationContainer.ShouldSkipBPSS)
                    {
                        TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType.Next));
                        return;
                    }
                    bpssApiResult = SetupInformationContainer.BpssApiResult;
                    string title = viewwTitle;
                    string message = string.Empty;
                    bool isSuccess = false;
                    // Only Success counts. Any other result value takes the failure branch and
                    // logs NoEvent.
                    if (bpssApiResult == BpssApiResult.Success)
                    {
                        message = Properties.Resources.BPSS_RESULT_SUCCESS_CONTENT;
                        title = Properties.Resources.BPSS_RESULT_SUCCESS_TITLE;
                        isSuccess = true;

                        BplusServiceSetupLogInformation.Instance.BPSSAPIResult = BplusServiceSetupLogInformation.ResultType.Passed;
                        // On success the selected device's ServicesList gains ServiceType.B1 and
                        // the static ServiceStatus becomes Enrolled; the failure branch changes
                        // neither.
                        SetupInformationContainer.SelectedDeviceInfo.ServicesList.Add(ServiceType.B1);
                        BplusServiceSetupLogInformation.ServiceStatus = BplusServiceSetupLogInformation.ServiceStatusType.Enrolled;

                    }
                    else
                    {
                        message = Properties.Resources.BPSS_RESULT_FAILED_CONTENT;
                        title = Properties.Resources.BPSS_RESULT_FAILED_TITLE;
                        isSuccess = false;

                        BplusServiceSetupLogInformation.Instance.BPSSAPIResult = BplusServiceSetupLogInformation.ResultType.NoEvent;
                    }

                    // Bound properties are set only after the branch, from the locals. The step is
                    // marked Completed when isSuccess is true and Failed otherwise.
                    IsSuccess = isSuccess;
                    ChangeStepStatus(isSuccess ? StepStatus.Completed : StepStatus.Failed);
                    BpssApiResultMessageContent = message;
                    ViewTitleName = title;

                }, false));
            }
        }
        #endregion
        #region Protected/Private Properties and Methods

        #endregion
    }
}
