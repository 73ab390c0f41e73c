/*
 * Drives the initial-setup guidance step. When the view loads, it creates a guidance dialog for
 * the selected device and shows it, passing itself as the listener. It then raises an automatic
 * Next transition. The dialog reports back through InitialSetupCompleted or
 * DeviceConnectionFailed, and each records the next view and dismisses the dialog. If neither
 * callback has recorded a choice by the time Show returns, TransitionNextView falls back to
 * SelectDeviceView. isNextIdDecided and nextID are shared between the load command and the
 * callbacks, and they must be reset before Show for each load to start clean.
 */
using EasySetup.App.Presentation;
using System;

namespace EasySetup.App.ViewModel.Sub.NavigationLayout
{
    /// <summary>
    /// Implements the dialog listener interface so the dialog service can report its outcome to
    /// this instance.
    /// </summary>
    internal class InitialSetupGuidanceViewModel : NavigationLayoutViewModelBase, IInitialSetupGuidanceDialogListener
    {
        /// <summary>
        /// 次のViewが決まったか
        /// </summary>
        private bool isNextIdDecided = false;

        /// <summary>
        /// InitialSetupGuidanceDialogService
        /// </summary>
        private InitialSetupGuidanceDialogService dialogService = null;

        /// <summary>
        /// 次のView
        /// </summary>
        private SubViewID nextID = SubViewID.SelectSoftwareView;

        /// <summary>
        /// ViewLoadedCommand
        /// </summary>
        private GalaSoft.MvvmLight.Command.RelayCommand viewLoadedCommand;

        /// <summary>
        /// Viewの名称
        /// </summary>
        public override SubViewID ViewID => SubViewID.InitialSetupGuidanceView;

        /// <summary>
        /// 次のViewID
        /// </summary>
        public override SubViewID NextViewID
        {
            // Holds whatever the last load decided; the initial SelectSoftwareView value is
            // overwritten on every load by TransitionNextView.
            get => this.nextID;
        }

        /// <summary>
        /// 戻るViewがあった場合、そのViewIDを返す。ない場合はnull。
        /// </summary>
        public override SubViewID BackViewID => SubViewID.SelectDeviceView;

        /// <summary>
        /// Viewのタイトル名
        /// </summary>
        public override string ViewTitleName
        {
            get
            {
                // The title reuses the server-connecting resource string.
                return Properties.Resources.CONNECTING_SERVER_VIEW_TITLE;
            }
            // Assignments are ignored, so the title cannot be changed from outside.
            protected set { }
        }
        /// <summary>
        /// 右トランジションボタンの表示情報
        /// </summary>
        public override ViewModel.DispObj.TransitionButtonDispObj RTrans1Button { get; } = new DispObj.TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// 右トランジションボタンの表示情報
        /// </summary>
        public override ViewModel.DispObj.TransitionButtonDispObj RTrans2Button { get; } = new DispObj.TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// 右トランジションボタンの表示情報
        /// </summary>
        public override ViewModel.DispObj.TransitionButtonDispObj RTrans3Button { get; } = new DispObj.TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// 左トランジションボタンの表示情報
        /// </summary>
        public override ViewModel.DispObj.TransitionButtonDispObj LTrans1Button { get; } = new DispObj.TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// 左トランジションボタンの表示情報
        /// </summary>
        public override ViewModel.DispObj.TransitionButtonDispObj LTrans2Button { get; } = new DispObj.TransitionButtonDispObj(DispObj.TransitionButtonDispObj.TransitionButtonType.Undefined, isVisible: false, isEnabled: false);

        /// <summary>
        /// ユーザー操作を介さずに、画面遷移を行うイベント
        /// </summary>
        public override event EventHandler<TransitionEventArgs> TransitionWithoutUserOperationEvent;

        /// <summary>
        /// ウィンドウを閉じる操作が可能か
        /// </summary>
        public override bool IsWindowCloseEnabled
        {
            // Closing the window is allowed throughout this step.
            get => true;
            protected set { }
        }
        /// <summary>
        /// The command is created on first access and cached, so every later binding reuses the
        /// same instance.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ViewLoadedCommand
            => this.viewLoadedCommand ?? (this.viewLoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Clears the previous load's outcome so that a decision from an earlier visit
                // cannot carry into this one.
                this.isNextIdDecided = false;

                // A new dialog service is built on every load from the device currently stored in
                // the container.
                this.dialogService = new InitialSetupGuidanceDialogService(this.SetupInformationContainer.SelectedDeviceInfo);
                // Callbacks may call SetNextViewID before this returns, and TransitionNextView
                // reads the result immediately afterward.
                this.dialogService.Show(this);

                // Runs without any user action, so the step always leaves automatically once the
                // dialog returns.
                this.TransitionNextView();
            }));

        /// <summary>
        /// Registers this view as the InitialSetup step in the navigation panel.
        /// </summary>
        public InitialSetupGuidanceViewModel(SetupInformationContainer container)
            : base(container, NavigationStepID.InitialSetup)
        {
        }


        /// <summary>
        /// 次のViewID を設定する
        /// </summary>
        /// <param name="viewID"></param>
        private void SetNextViewID(SubViewID viewID)
        {
            // Records the destination that NextViewID will report.
            this.nextID = viewID;
            // Marks the choice as made so that TransitionNextView keeps it instead of applying its
            // fallback.
            this.isNextIdDecided = true;
        }

        /// <summary>
        /// 画面遷移指示イベントを発生させる
        /// </summary>
        private void TransitionNextView()
        {
            // No callback fired during Show, so the flow goes back to device selection.
            if (!this.isNextIdDecided)
            {
                this.SetNextViewID(SubViewID.SelectDeviceView);
            }

            // Only the SelectSoftwareView outcome records Pass in the setup log.
            switch (this.nextID)
            {
                case SubViewID.SelectDeviceView:
                    if (Core.Log.HWSetupLogInformation.Instance.InitialSetupGuidanceResult == Core.Log.HWSetupLogInformation.ResultType.NoEvent)
                    {
                        Core.Log.HWSetupLogInformation.Instance.InitialSetupGuidanceResult = Core.Log.HWSetupLogInformation.ResultType.NoEvent;
                    }
                    break;
                case SubViewID.SelectSoftwareView:
                    Core.Log.HWSetupLogInformation.Instance.InitialSetupGuidanceResult = Core.Log.HWSetupLogInformation.ResultType.Pass;
                    break;
            }
            // The event always carries Next, so the actual destination differs only through the
            // NextViewID value set above.
            this.TransitionWithoutUserOperationEvent?.Invoke(this, new TransitionEventArgs(DispObj.TransitionButtonDispObj.TransitionButtonType.Next));
        }

        /// <summary>
        /// Called when the dialog reports that setup finished; it routes forward to software
        /// selection.
        /// </summary>
        public void InitialSetupCompleted(InitialSetupGuidanceDialogService dialogService)
        {
            this.SetNextViewID(SubViewID.SelectSoftwareView);

            // Dismisses the dialog instance passed by the caller, not the field.
            dialogService.Dismiss();
        }

        /// <summary>
        /// Called when the dialog reports a connection failure; it routes back to device selection.
        /// </summary>
        public void DeviceConnectionFailed(InitialSetupGuidanceDialogService dialogService)
        {
            this.SetNextViewID(SubViewID.SelectDeviceView);

            // Dismisses the dialog after the destination is recorded, so the choice is already set
            // when control returns from Show.
            dialogService.Dismiss();
        }
    }
}
