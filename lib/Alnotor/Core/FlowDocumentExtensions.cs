/*
 * Sends a WPF FlowDocument to a printer or to an XPS file, each chosen in a standard dialog;
 * cancelling the dialog returns without output.
 */
using System.IO;
using System.IO.Packaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;

namespace Alnotor.Core
{
    public static class FlowDocumentExtensions
    {
        /// <summary>
        /// Печать документа через стандартный диалог печати.
        /// </summary>
        public static void Print(this FlowDocument document, string title)
        {
            var dialog = new PrintDialog();
            // ShowDialog returns bool?, so null and false both count as cancel.
            if (dialog.ShowDialog() != true)
                return;

            // Страница и одна колонка по ширине области печати выбранного принтера.
            document.PageWidth = dialog.PrintableAreaWidth;
            // These sizes stay set on the document after printing.
            document.PageHeight = dialog.PrintableAreaHeight;
            document.ColumnWidth = dialog.PrintableAreaWidth;
            // FlowDocument gives its paginator only through IDocumentPaginatorSource, hence the
            // cast.
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
        }

        /// <summary>
        /// Сохранение документа в XPS; файл выбирает пользователь, name - имя по умолчанию.
        /// </summary>
        public static void SaveXps(this FlowDocument document, string name)
        {
            var dialog = new SaveFileDialog
            {
                FileName = name,
                DefaultExt = ".xps",
                Filter = "Документ XPS (*.xps)|*.xps",
            };
            if (dialog.ShowDialog() != true)
                return;

            // An existing file is removed first so that the XPS package is created empty instead
            // of being opened with its old parts.
            if (File.Exists(dialog.FileName))
                File.Delete(dialog.FileName);
            // Disposing the package closes the file; CompressionOption.Maximum trades saving time
            // for size.
            using (var xps = new XpsDocument(dialog.FileName, FileAccess.ReadWrite, CompressionOption.Maximum))
            {
                XpsDocument.CreateXpsDocumentWriter(xps).Write(((IDocumentPaginatorSource)document).DocumentPaginator);
            }
        }
    }
}
