/*
 * Stand-in for WAF's System.Waf.Applications.Services.FileType: one entry of a file dialog's type
 * list, e.g. new FileType("Дамп программы", ".zip").
 */
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// A file type: its description and its extension with the dot.
    /// </summary>
    public class FileType
    {
        public FileType(string description, string fileExtension)
        {
            Description = description;
            FileExtension = fileExtension;
        }

        public string Description { get; }

        public string FileExtension { get; }
    }
}
