/*
 * Represents one installable software entry on a selection screen. It holds the ID, a package
 * control service created from the ID and a URL, and bindable selection and enabled flags. The
 * display name and description come from the ID, and the setup pattern comes from the service.
 */
using EasySetup.Core;
using EasySetup.Core.PackageControl;
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.DispObj
{
    /// <summary>
    /// 各ソフトウェアの表示情報を提供するクラス
    /// </summary>
    public class SoftwareDispObj : ObservableObject
    {
        #region Private Property

        private bool isSelected;
        /// <summary>
        /// Entries start enabled and, because isSelected defaults to false, unselected unless the
        /// setup pattern overrides it.
        /// </summary>
        private bool isEnabled = true;

        #endregion

        #region Constructor

        public SoftwareDispObj(SoftwareID id, string url)
        {
            this.ID = id;
            // The service is created once per instance. SetupPattern, and through it IsSelected,
            // is read from this service on each access.
            this.PackageControlService = PackageControlBaseService.CreateService(id, url);
        }

        #endregion

        #region Public Property

        /// <summary>
        /// ソフトウェアのIDを取得する
        /// </summary>
        public SoftwareID ID { get; }
        
        /// <summary>
        /// パッケージ制御サービスを取得する
        /// </summary>
        public PackageControlBaseService PackageControlService { get; }

        /// <summary>
        /// ソフトウェアの表示名
        /// </summary>
        public string DisplayName => this.ID.GetDisplayName();

        /// <summary>
        /// ソフトウェアの説明
        /// </summary>
        public string Description => this.ID.GetDescription();

        /// <summary>
        /// ソフトウェアが選択中か
        /// </summary>
        public bool IsSelected
        {
            // An Undefined setup pattern makes IsSelected read true whatever was set. The stored
            // flag still changes and raises notification, but it is only returned for other
            // patterns.
            get => this.SetupPattern == SetupPattern.Undefined ? true : this.isSelected;
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(()=>this.IsSelected);
                }
            }
        }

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

        public SetupPattern SetupPattern => this.PackageControlService.SetupPattern;

        #endregion
    }
}
