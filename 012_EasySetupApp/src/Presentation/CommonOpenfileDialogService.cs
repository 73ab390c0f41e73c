/*
 * Opens a folder picker and returns the chosen folder's path, or null if the user cancels. The
 * starting folder is used only when it exists on disk.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;

namespace EasySetup.App.Presentation
{
    public class CommonOpenFileDialogService
    {
        public static string SelectDirectory(string initialDirectory)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            // A path that does not exist, or is null, is not passed to the dialog, so the dialog
            // opens at its own default location.
            if (Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return dialog.FileName;
            }

            return null;
        }
    }
}
