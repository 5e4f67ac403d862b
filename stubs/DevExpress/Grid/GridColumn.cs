/*
 * Stand-in for DevExpress.Xpf.Grid.GridColumn and the grid's column collection. A column shows the
 * row property named by FieldName (a binding path) under Header (FieldName when no header is set),
 * or, with a CellTemplate or CellTemplateSelector, that template over an EditGridCellData. Visible
 * and VisibleIndex place it among the visible columns as in DevExpress: a hidden column has
 * VisibleIndex -1, setting VisibleIndex moves the column there, and the grid renumbers the others.
 * Columns are Freezables held by the grid, so their bindings see the grid's DataContext.
 */
using System.Linq;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A column of a GridControl.
    /// </summary>
    public class GridColumn : Freezable
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(
            "FieldName", typeof(string), typeof(GridColumn), new PropertyMetadata(null, OnColumnChanged));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(GridColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            "Visible", typeof(bool), typeof(GridColumn), new PropertyMetadata(true, OnColumnChanged));

        public static readonly DependencyProperty VisibleIndexProperty = DependencyProperty.Register(
            "VisibleIndex", typeof(int), typeof(GridColumn), new PropertyMetadata(-1, OnColumnChanged));

        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            "CellTemplate", typeof(DataTemplate), typeof(GridColumn), new PropertyMetadata(null, OnColumnChanged));

        public static readonly DependencyProperty CellTemplateSelectorProperty = DependencyProperty.Register(
            "CellTemplateSelector", typeof(System.Windows.Controls.DataTemplateSelector), typeof(GridColumn), new PropertyMetadata(null, OnColumnChanged));

        /// <summary>
        /// The path of the row property the column shows.
        /// </summary>
        /// <summary>
        /// The descriptor of a column made from a typed list (a DataTable's column).
        /// </summary>
        internal System.ComponentModel.PropertyDescriptor Descriptor { get; set; }

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// The position among the visible columns, -1 for a hidden column.
        /// </summary>
        public int VisibleIndex
        {
            get { return (int)GetValue(VisibleIndexProperty); }
            set { SetValue(VisibleIndexProperty, value); }
        }

        /// <summary>
        /// The template of the cells; its DataContext is an EditGridCellData.
        /// </summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        /// <summary>
        /// Picks the template of each cell; it is given the cell's EditGridCellData.
        /// </summary>
        public System.Windows.Controls.DataTemplateSelector CellTemplateSelector
        {
            get { return (System.Windows.Controls.DataTemplateSelector)GetValue(CellTemplateSelectorProperty); }
            set { SetValue(CellTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// The grid the column belongs to.
        /// </summary>
        internal GridControl Owner { get; set; }

        /// <summary>
        /// The DataGrid column that shows this column.
        /// </summary>
        internal System.Windows.Controls.DataGridColumn DataGridColumn { get; set; }

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridColumn)d;
            column.Owner?.OnColumnChanged(column, e.Property);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridColumn();
        }
    }

    /// <summary>
    /// The columns of a GridControl.
    /// </summary>
    public class GridColumnCollection : FreezableCollection<GridColumn>
    {
        /// <summary>
        /// The column with the given FieldName, or null.
        /// </summary>
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(x => x.FieldName == fieldName); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridColumnCollection();
        }
    }
}
