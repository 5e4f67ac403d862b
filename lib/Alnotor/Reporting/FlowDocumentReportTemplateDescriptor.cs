using System;
using System.IO;
using System.Xml;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Шаблон этикетки или отчёта: файл XAML с FlowDocument. Если в
    /// <see cref="UserDefinedTemplateFolder"/> лежит файл с тем же именем (шаблон, изменённый
    /// пользователем), берётся он. Разметка читается сразу, а разбирается при первом обращении к
    /// <see cref="ReportTemplate"/>, так что поиск шаблонов не строит документов.
    /// </summary>
    public class FlowDocumentReportTemplateDescriptor
    {
        const string FlowDocumentElement = "FlowDocument";

        readonly string _xaml;
        ReportTemplate _reportTemplate;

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
            _xaml = File.ReadAllText(File.Exists(userFile) ? userFile : templateFile);

            using (var reader = XmlReader.Create(new StringReader(_xaml)))
            {
                reader.MoveToContent();
                if (reader.LocalName != FlowDocumentElement)
                    throw new FormatException("Шаблон должен быть документом FlowDocument");
            }
        }

        /// <summary>
        /// Файл шаблона, по которому он найден.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Название шаблона - имя файла без расширения.
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(FileName);

        public ReportTemplate ReportTemplate => _reportTemplate ?? (_reportTemplate = new ReportTemplate(_xaml));

        public override string ToString() => Name;
    }
}
