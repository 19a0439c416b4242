// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog and CommonFileDialogResult: asks for one
// or more files with WinForms' OpenFileDialog.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        private string[] _fileNames = new string[0];

        public bool Multiselect { get; set; }

        /// <summary>The files chosen in the last ShowDialog that ended with Ok.</summary>
        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new OpenFileDialog { Multiselect = Multiselect })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                // After Cancel, FileNames keeps the earlier names here; the library throws
                // instead.
                _fileNames = dialog.FileNames;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
