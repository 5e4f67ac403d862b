/*
 * Stand-in for WAF's System.Waf.Applications.Services.FileDialogResult: what a file dialog
 * returns. A cancelled dialog gives no file name and IsValid false.
 */
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// The file the user chose, if any.
    /// </summary>
    public class FileDialogResult
    {
        public FileDialogResult(string fileName, FileType selectedFileType)
        {
            FileName = fileName;
            SelectedFileType = selectedFileType;
        }

        /// <summary>
        /// The chosen file, or null when the dialog was cancelled.
        /// </summary>
        public string FileName { get; }

        public FileType SelectedFileType { get; }

        /// <summary>
        /// True when a file was chosen.
        /// </summary>
        public bool IsValid
        {
            get { return FileName != null; }
        }
    }
}
