/*
 * Prints a grid as a bordered table under a bold title. The columns are the grid's visible columns
 * that have a field name, in their visible order, and the first row holds their headers. Each item
 * of the default collection view over the grid's items source becomes one row. Each cell's text is
 * read off the item by following the column's field name as a dotted property path.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Alnotor.Core;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Prints the rows of a grid, as it shows them, as a table with its visible columns.
    /// </summary>
    public static class PrintHelper
    {
        public static void PrintGrid(DataViewBase view, string title)
        {
            var grid = view?.Grid;
            // A null view, or a view with no grid, prints nothing.
            if (grid == null)
                return;

            // Columns without a field name are skipped, since GetValue needs a path to read.
            var columns = grid.Columns.Where(c => c.Visible && !string.IsNullOrEmpty(c.FieldName)).OrderBy(c => c.VisibleIndex).ToList();
            var table = new Table { CellSpacing = 0, BorderBrush = System.Windows.Media.Brushes.Black, BorderThickness = new Thickness(0.5) };
            foreach (var column in columns)
                table.Columns.Add(new TableColumn());

            var rows = new TableRowGroup();
            var header = new TableRow { FontWeight = FontWeights.Bold };
            foreach (var column in columns)
                header.Cells.Add(Cell((column.Header ?? column.FieldName).ToString()));
            rows.Rows.Add(header);

            // The rows as the grid shows them: searched and sorted in the collection's default view.
            foreach (var item in (IEnumerable)CollectionViewSource.GetDefaultView(grid.ItemsSource) ?? new object[0])
            {
                var row = new TableRow();
                foreach (var column in columns)
                    row.Cells.Add(Cell(GetValue(item, column.FieldName)));
                rows.Rows.Add(row);
            }
            table.RowGroups.Add(rows);

            // An infinite column width keeps the page in one column, so the table is not split
            // across page columns.
            var document = new FlowDocument { FontSize = 11, ColumnWidth = double.PositiveInfinity };
            document.Blocks.Add(new Paragraph(new Run(title)) { FontSize = 16, FontWeight = FontWeights.Bold });
            document.Blocks.Add(table);
            document.Print(title);
        }

        private static TableCell Cell(string text)
        {
            return new TableCell(new Paragraph(new Run(text))) { BorderBrush = System.Windows.Media.Brushes.Black, BorderThickness = new Thickness(0.5), Padding = new Thickness(2) };
        }

        /// <summary>
        /// Reads a property path such as "Model.FullName" off the row.
        /// </summary>
        private static string GetValue(object item, string path)
        {
            object value = item;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                    break;
                // A missing property or a null step ends the walk with null, so the cell is empty;
                // for example, "Model.FullName" with Model null gives "".
                value = value.GetType().GetProperty(name)?.GetValue(value);
            }
            return value?.ToString() ?? "";
        }
    }
}
