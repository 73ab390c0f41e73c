/*
 * Models a navigation button whose kind, visibility and enabled state are bindable, with a label
 * chosen by kind from localized resources. Changing the kind announces both the kind and the
 * label. The instance also listens to the shared resource service and re-announces the label
 * whenever that service reports a change. The subscription is made in the constructor and removed
 * in the finalizer.
 */
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.DispObj
{
    public class TransitionButtonDispObj : ObservableObject
    {
        /// <summary>
        /// Several kinds share a label. Next and NextToInstallation both show the next text, and
        /// Cancel, ServiceRegistrationCancel and DownloadCancel all show the cancel text, so
        /// callers must tell them apart by ButtonType rather than by label.
        /// </summary>
        public enum TransitionButtonType
        {
            Undefined,
            Back,
            Next,
            Close,
            Cancel,
            ServiceRegistrationCancel,
            Retry,
            NextToInstallation,
            DownloadCancel,
            Exit
        }

        #region Private Property

        private TransitionButtonType buttonType;
        private bool isVisible;
        private bool isEnabled;

        #endregion
        /// <summary>
        /// ボタンのタイプを取得または設定する
        /// </summary>
        public TransitionButtonType ButtonType
        {
            get => this.buttonType;
            set
            {
                if (this.buttonType != value)
                {
                    this.buttonType = value;
                    this.RaisePropertyChanged(() => this.ButtonType);
                    // ButtonName is computed from ButtonType and has no setter of its own, so it
                    // has to be announced here or bound labels would keep the old text.
                    this.RaisePropertyChanged(() => this.ButtonName);
                }
            }
        }

        /// <summary>
        /// ボタンに表示する名前を取得する
        /// </summary>
        public string ButtonName
        {
            get
            {
                switch (this.ButtonType)
                {
                    case TransitionButtonType.Back:
                        return Properties.Resources.BACK_FUNCTION;
                    case TransitionButtonType.Next:
                        return Properties.Resources.NEXT_FUNCTION;
                    case TransitionButtonType.Cancel:
                        return Properties.Resources.CANCEL_FUNCTION;
                    case TransitionButtonType.ServiceRegistrationCancel:
                        return Properties.Resources.CANCEL_FUNCTION;
                    case TransitionButtonType.Close:
                        return Properties.Resources.CLOSE_FUNCTION;
                    case TransitionButtonType.Retry:
                        return Properties.Resources.RETRY_FUNCTION;
                    case TransitionButtonType.NextToInstallation:
                        return Properties.Resources.NEXT_FUNCTION;
                    case TransitionButtonType.DownloadCancel:
                        return Properties.Resources.CANCEL_FUNCTION;
                    case TransitionButtonType.Exit:
                        return Properties.Resources.EXIT_FUNCTION;
                    // Undefined and any kind not listed above give a null label.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// ボタンの表示状態
        /// </summary>
        public bool IsVisible
        {
            get => this.isVisible;
            set
            {
                if (this.isVisible != value)
                {
                    this.isVisible = value;
                    this.RaisePropertyChanged(() => this.IsVisible);
                }
            }
        }

        /// <summary>
        /// ボタンの利用状態
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    this.RaisePropertyChanged(() => this.IsEnabled);
                }
            }
        }

        public TransitionButtonDispObj(TransitionButtonType type, bool isVisible = false, bool isEnabled = false)
        {
            // The initial values go through the setters. For type Undefined and the false
            // defaults, no notification is raised because the fields already hold those values.
            this.ButtonType = type;
            this.IsVisible = isVisible;
            this.IsEnabled = isEnabled;
            ResourceService.Current.PropertyChanged += Current_PropertyChanged;
        }

        ~TransitionButtonDispObj()
        {
            ResourceService.Current.PropertyChanged -= Current_PropertyChanged;
        }

        /// <summary>
        /// The label is raised for any property name the resource service reports, so a culture
        /// switch refreshes the bound text without recreating the button.
        /// </summary>
        private void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => ButtonName);
        }
    }
}
