/*
 * Stand-in for DevExpress.Xpf.Grid.EditGridCellData and RowData: what a templated cell of the grid
 * shows and what its CellTemplateSelector is given. Value follows the row's FieldName property;
 * RowData.Row is the row's object.
 */
using System.Windows;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// The data of one cell.
    /// </summary>
    public class EditGridCellData : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(EditGridCellData));

        internal EditGridCellData(object row, string fieldName)
        {
            RowData = new RowData(row);
            if (!string.IsNullOrEmpty(fieldName))
            {
                BindingOperations.SetBinding(this, ValueProperty, new Binding(fieldName) { Source = row, Mode = BindingMode.OneWay });
            }
        }

        /// <summary>
        /// The value of the column's field in this row; null when the column has no FieldName.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public RowData RowData { get; }
    }

    /// <summary>
    /// The data of one row.
    /// </summary>
    public class RowData
    {
        internal RowData(object row)
        {
            Row = row;
        }

        /// <summary>
        /// The row's object, an item of the grid's ItemsSource.
        /// </summary>
        public object Row { get; }
    }
}
