/*
 * Stand-in for WAF's System.Waf.Presentation.Services.FileDialogService: IFileDialogService on
 * WPF's save file dialog (Microsoft.Win32.SaveFileDialog), filtered to the one file type. The owner
 * may be a window, an element inside one, or anything else for none.
 */
using System.Waf.Applications.Services;
using System.Windows;
using Microsoft.Win32;

namespace System.Waf.Presentation.Services
{
    /// <summary>
    /// Asks for files with WPF's file dialogs.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        public FileDialogResult ShowSaveFileDialog(object owner, FileType fileType, string defaultFileName)
        {
            var dialog = new SaveFileDialog
            {
                FileName = defaultFileName,
                DefaultExt = fileType.FileExtension,
                Filter = fileType.Description + "|*" + fileType.FileExtension,
                AddExtension = true
            };

            Window ownerWindow = owner as Window ?? (owner is DependencyObject element ? Window.GetWindow(element) : null);
            if (dialog.ShowDialog(ownerWindow) == true)
            {
                return new FileDialogResult(dialog.FileName, fileType);
            }

            return new FileDialogResult(null, null);
        }
    }
}
