using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Готовый к печати документ и печать через диалог WPF или на заранее выбранный принтер.
    /// </summary>
    public class FlowDocumentPrintedReport
    {
        public FlowDocumentPrintedReport(FlowDocument document)
        {
            Document = document;
        }

        public FlowDocument Document { get; }

        /// <summary>
        /// Печать с выбором принтера в стандартном диалоге.
        /// </summary>
        public void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
                dialog.PrintDocument(Paginator(dialog.PrintTicket), "Печать");
        }

        /// <summary>
        /// Печать на принтер из args без диалога; без args принтер выбирается в диалоге.
        /// </summary>
        /// <returns>использованные настройки (для следующей печати) или null, если печать отменена</returns>
        public PrintArgs PrintArgs(PrintArgs args)
        {
            if (args == null)
            {
                args = CreatePrintArgs();
                if (args == null)
                    return null;
            }

            var queue = args.GetPrintQueue();
            var ticket = args.GetPrintTicket(queue);
            PrintQueue.CreateXpsDocumentWriter(queue).Write(Paginator(ticket), ticket);
            return args;
        }

        /// <summary>
        /// Выбор принтера и настроек в стандартном диалоге печати.
        /// </summary>
        /// <returns>выбранное или null, если диалог отменён</returns>
        public static PrintArgs CreatePrintArgs()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return null;
            return Reporting.PrintArgs.From(dialog.PrintQueue, dialog.PrintTicket);
        }

        /// <summary>
        /// Разбивка на страницы размера из шаблона, а если в шаблоне он не задан - по бумаге принтера.
        /// </summary>
        DocumentPaginator Paginator(PrintTicket ticket)
        {
            var paginator = ((IDocumentPaginatorSource)Document).DocumentPaginator;
            double width = Document.PageWidth;
            double height = Document.PageHeight;
            if (double.IsNaN(width) || double.IsNaN(height))
            {
                width = ticket.PageMediaSize?.Width ?? paginator.PageSize.Width;
                height = ticket.PageMediaSize?.Height ?? paginator.PageSize.Height;
                Document.ColumnWidth = width;
            }
            paginator.PageSize = new Size(width, height);
            return paginator;
        }
    }
}
