/*
 * Renders recorded data changes, grouped by transaction, as a table in a flow document. For each
 * group, Process writes a shaded row with the timestamp and a row with the stack trace. It then
 * writes a row per changed entity, each followed by one row per changed property, and closes the
 * group with a separator and an empty row. Every row goes through TraceRowColumns, and the
 * document's blocks are replaced only once the whole table is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using Alnotor.RFID.KIZ.DB.LogTracker;
using Alnotor.RFID.KIZ.WPF.Helpers;

namespace Alnotor.RFID.KIZ.WPF.View.Tracing
{
    /// <summary>
    /// Логика взаимодействия для TracingWindow.xaml
    /// </summary>
    public partial class TracingWindow : Window, ITracingWindow
    {
        public TracingWindow()
        {
            InitializeComponent();
        }

        #region ITracingWindow

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        public void Process(IEnumerable<IGrouping<ChangeTransaction, ChangeItem>> itemsByTransactions)
        {
            // Built off-screen and swapped in at the end, so the old contents stay until the new
            // table is complete. An empty sequence leaves an empty table.
            var table = new Table();
            foreach (var grouping in itemsByTransactions)
            {
                var transaction = grouping.Key;
                ProcessTransaction(transaction, table);

                foreach (var change in grouping)
                {
                    ProcessChange(change, table);
                }

                TraceRow(table, null, "------------------------------------------------------------");
                TraceRow(table, null, "");

            }
            flowDoc.Blocks.Clear();
            flowDoc.Blocks.Add(table);
        }

        #region Обработка
        private void ProcessChange(ChangeItem change, Table table)
        {
            ProcessChangeSelf(change, table);

            foreach (var ce in change.ChangeItemProperties)
            {
                ProcessChangeItemProperty(ce, table);
            }
        }

        private void ProcessTransaction(ChangeTransaction transaction, Table table)
        {
            TraceRow(table, Brushes.LightGray, $"Транцакция: [{transaction.Timestamp}]");
            TraceRow(table, null, "Стек:" + System.Environment.NewLine + transaction.StackTrace);
        }

        private void ProcessChangeSelf(ChangeItem change, Table table)
        {
            TraceRow(table, null, $"ID: {change.EntityId}; State: {change.EntityState}; Тип: [{change.EntityType}];");
        }

        private void ProcessChangeItemProperty(ChangeItemProperty changeItemProperty, Table tableRowGroup)
        {
            TraceRowColumns(tableRowGroup, null, changeItemProperty.PropertyName, "До: [" + changeItemProperty.BeforeChange + "]",
                                                 "После: [" + changeItemProperty.AfterChange + "]",
                                                 $"Админ. режим: [{changeItemProperty.InAdminMode}]");
        }
        #endregion

        #region вывод
        private void TraceRow(Table rowGroup, Brush background, string data)
        {
            TraceRowColumns(rowGroup, background, data);
        }

        private void TraceRowColumns(Table table, Brush background, params string[] columns)
        {
            var row = new TableRow();
            foreach (var columnData in columns)
            {
                var cell = new TableCell();
                // Rows with fewer than four values make each cell span four columns. A property
                // row passes four strings and gets four single cells. TraceRow passes one string
                // and gets one cell spanning all four, so headers and separators run the full
                // width.
                if (columns.Length < 4)
                {
                    cell.ColumnSpan = 4;
                }
                if (background != null)
                {
                    cell.Background = background;
                }
                cell.Blocks.Add(new Paragraph(new Run(columnData)));
                row.Cells.Add(cell);
            }

            // Each row gets its own row group, so the table holds as many groups as rows.
            var rowGroup = new TableRowGroup();
            rowGroup.Rows.Add(row);
            table.RowGroups.Add(rowGroup);
        }
        #endregion
        #endregion
    }
}
