// Stand-in for the Windows API Code Pack's CommonOpenFileDialog, which no registry here serves.
// It picks a folder only, through WinForms' FolderBrowserDialog: the options that the window
// sets are taken as they are.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        /// <summary>
        /// The folder chosen.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Title })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
