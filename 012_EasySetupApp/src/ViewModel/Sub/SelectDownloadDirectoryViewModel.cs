/*
 * Lets the user choose the folder that downloads are saved to; this is the step DownloadOnly
 * models reach directly. The path is filled from the default settings when the view loads and can
 * be replaced through a folder dialog. Next is enabled only while the path names an existing
 * directory. Pressing Next copies the path into SetupInformationContainer for the following view.
 */
using EasySetup.App.Presentation;
using EasySetup.App.Properties;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.Core;
using EasySetup.Core.PackageControl;
using EasySetup.Core.StatusChecker;
using EasySetup.Core.SupportWebSite;
using GalaSoft.MvvmLight.Command;
using System.IO;
using System.Threading.Tasks;

namespace EasySetup.App.ViewModel.Sub
{
    public class SelectDownloadDirectoryViewModel : SubViewModelBase
    {
        public override SubViewID ViewID => SubViewID.SelectDownloadDirectoryView;
        public override SubViewID NextViewID => SubViewID.DownloadView;
        /// <summary>
        /// Going back skips the package information view. With a preset model found, it uses the
        /// model selection view's BackViewID; otherwise it goes wherever the package information
        /// view would go back to.
        /// </summary>
        public override SubViewID BackViewID
        {
            get
            {
                if (this.SetupInformationContainer.SpecifyProductFound)
                {
                    return SubViewModelContainer.Instance.Container[SubViewID.SelectModelView].BackViewID;
                }

                return SubViewModelContainer.Instance.Container[SubViewID.PackageInformationServerView].BackViewID;
            }
        }

        public override string ViewTitleName
        {
            get
            {
                return Resources.SELECT_DOWNLOAD_FOLDER_VIEW_TITLE;
            }

            protected set
            {
            }
        }

        public override TransitionButtonDispObj RTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj RTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Back,　true, true);
        public override TransitionButtonDispObj RTrans3Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Next, true, false);

        public override TransitionButtonDispObj LTrans1Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);
        public override TransitionButtonDispObj LTrans2Button { get; } = new TransitionButtonDispObj(
            TransitionButtonDispObj.TransitionButtonType.Undefined, false, false);

        public override bool IsWindowCloseEnabled { get => true; protected set { } }

        private string downloadDirectoryPath;
        public string DownloadDirectoryPath
        {
            get
            {
                return downloadDirectoryPath;
            }
            // Every change re-checks the folder on disk. Directory.Exists returns false for null
            // or empty strings, so Next stays disabled until an existing folder is set.
            set
            {
                if (downloadDirectoryPath != value)
                {
                    downloadDirectoryPath = value;
                    RaisePropertyChanged(() => DownloadDirectoryPath);

                    RTrans3Button.IsEnabled = Directory.Exists(DownloadDirectoryPath);
                }
            }
        }

        private RelayCommand viewLoadedCommand;
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                return viewLoadedCommand ?? (viewLoadedCommand = new RelayCommand(() =>
                {
                    // Each time this command runs, the path is reset to the default, replacing any
                    // folder chosen on an earlier visit.
                    DownloadDirectoryPath = DefaultSettingService.Instance.DownloadDirectoryPath;
                }, false));
            }
        }

        private RelayCommand selectDirectoryCommand;
        public RelayCommand SelectDirectoryCommand
        {
            get
            {
                return selectDirectoryCommand ?? (selectDirectoryCommand = new RelayCommand(() =>
                {
                    // The dialog opens at the current path. Any result that is not an existing
                    // directory is ignored, so the previous path and the Next state stay as they
                    // were.
                    var directory = CommonOpenFileDialogService.SelectDirectory(DownloadDirectoryPath);
                    if (Directory.Exists(directory))
                    {
                        DownloadDirectoryPath = directory;
                    }
                }, false));
            }
        }

        public SelectDownloadDirectoryViewModel(SetupInformationContainer container) : base(container)
        {
        }

        /// <summary>
        /// Contains no await, so it completes synchronously; it hands the chosen path to the
        /// container before the normal transition.
        /// </summary>
        public override async Task<TransitionActionType> OnRTrans3ButtonClickCommand()
        {
            this.SetupInformationContainer.DownloadDestinationDirectoryPath = DownloadDirectoryPath;
            return TransitionActionType.Normal;
        }
    }
}
