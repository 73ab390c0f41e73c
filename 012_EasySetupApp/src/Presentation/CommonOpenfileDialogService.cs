using System.IO;
using System.Windows.Forms;

namespace EasySetup.App.Presentation
{
    public class CommonOpenFileDialogService
    {
        // Folder picker: WinForms' FolderBrowserDialog (the WindowsAPICodePack dialog is not served).
        public static string SelectDirectory(string initialDirectory)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(initialDirectory))
                {
                    dialog.SelectedPath = initialDirectory;
                }
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }

            return null;
        }
    }
}
