using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Разметка FlowDocument, по которой строится документ для печати: по странице (этикетке)
    /// на каждый объект данных, с привязками ({Binding ...}) к этому объекту.
    /// </summary>
    public class ReportTemplate
    {
        readonly string _xaml;

        /// <exception cref="FormatException">в разметке не FlowDocument</exception>
        public ReportTemplate(string xaml)
        {
            _xaml = xaml;
            Parse();
        }

        /// <summary>
        /// Строит документ: блоки шаблона повторяются для каждого объекта, каждый раз с новой
        /// страницы; размеры страницы, шрифт и ресурсы - из шаблона.
        /// </summary>
        public FlowDocumentPrintedReport BuildAndPrepareReports(object[] source)
        {
            var document = Parse();
            var firstBlocks = TakeBlocks(document);

            for (int i = 0; i < source.Length; i++)
            {
                var blocks = i == 0 ? firstBlocks : TakeBlocks(Parse());
                var section = new Section { DataContext = source[i], BreakPageBefore = i > 0 };
                section.Blocks.AddRange(blocks);
                document.Blocks.Add(section);
            }

            // Одна колонка на всю ширину страницы.
            if (!double.IsNaN(document.PageWidth))
                document.ColumnWidth = document.PageWidth;

            // Привязки обновляются через диспетчер: ждём их, чтобы печатались данные, а не пустые поля.
            document.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
            return new FlowDocumentPrintedReport(document);
        }

        FlowDocument Parse()
        {
            return XamlReader.Parse(_xaml) as FlowDocument
                   ?? throw new FormatException("Шаблон должен быть документом FlowDocument");
        }

        static Block[] TakeBlocks(FlowDocument document)
        {
            var blocks = document.Blocks.ToArray();
            document.Blocks.Clear();
            return blocks;
        }
    }
}
