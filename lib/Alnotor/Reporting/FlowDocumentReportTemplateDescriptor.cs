using System.IO;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Шаблон этикетки или отчёта: файл XAML с FlowDocument. Если в
    /// <see cref="UserDefinedTemplateFolder"/> лежит файл с тем же именем (шаблон, изменённый
    /// пользователем), берётся он.
    /// </summary>
    public class FlowDocumentReportTemplateDescriptor
    {
        /// <summary>
        /// Папка шаблонов, изменённых пользователем.
        /// </summary>
        public static string UserDefinedTemplateFolder { get; set; }

        /// <exception cref="System.Exception">файл не читается или в нём не FlowDocument</exception>
        public FlowDocumentReportTemplateDescriptor(string templateFile)
        {
            FileName = templateFile;
            string userFile = string.IsNullOrEmpty(UserDefinedTemplateFolder)
                ? null
                : Path.Combine(UserDefinedTemplateFolder, Path.GetFileName(templateFile));
            ReportTemplate = new ReportTemplate(File.ReadAllText(File.Exists(userFile) ? userFile : templateFile));
        }

        /// <summary>
        /// Файл шаблона, по которому он найден.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Название шаблона - имя файла без расширения.
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(FileName);

        public ReportTemplate ReportTemplate { get; }

        public override string ToString() => Name;
    }
}
