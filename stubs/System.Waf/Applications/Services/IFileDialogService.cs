/*
 * Stand-in for WAF's System.Waf.Applications.Services.IFileDialogService and its extension
 * ShowSaveFileDialog(fileType, defaultFileName), the only call the program makes. Bound to
 * System.Waf.Presentation.Services.FileDialogService, which shows WPF's save dialog; tests give
 * their own implementation.
 */
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// Asks the user for a file.
    /// </summary>
    public interface IFileDialogService
    {
        /// <summary>
        /// Asks where to save a file of the given type, proposing defaultFileName.
        /// </summary>
        FileDialogResult ShowSaveFileDialog(object owner, FileType fileType, string defaultFileName);
    }

    /// <summary>
    /// IFileDialogService calls without an owner.
    /// </summary>
    public static class FileDialogServiceExtensions
    {
        public static FileDialogResult ShowSaveFileDialog(this IFileDialogService service, FileType fileType, string defaultFileName)
        {
            return service.ShowSaveFileDialog(null, fileType, defaultFileName);
        }
    }
}
