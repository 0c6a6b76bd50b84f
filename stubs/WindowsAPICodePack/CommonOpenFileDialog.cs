// Replacement for CommonOpenFileDialog of the Windows API Code Pack (NuGet does not serve it):
// only the members the wizard calls, handing on to Windows Forms' FolderBrowserDialog for a folder
// picker and OpenFileDialog otherwise.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string FileName { get; private set; }

        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Title = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = dialog.FileName;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
