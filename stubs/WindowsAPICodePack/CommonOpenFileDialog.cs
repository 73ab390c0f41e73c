// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs),
// which no registry serves: the members CommonOpenFileDialogService calls, handing the work to
// WinForms' FolderBrowserDialog (folder picker) or OpenFileDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        /// <summary>True: a folder is picked; false: a file.</summary>
        public bool IsFolderPicker { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>The folder or file picked.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
                {
                    return Result(dialog.ShowDialog(), dialog.SelectedPath);
                }
            }
            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? string.Empty })
            {
                return Result(dialog.ShowDialog(), dialog.FileName);
            }
        }

        private CommonFileDialogResult Result(DialogResult result, string path)
        {
            if (result != DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = path;
            return CommonFileDialogResult.Ok;
        }
    }
}
