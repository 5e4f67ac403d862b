/*
 * Stand-in for DevExpress.Xpf.Grid.GridControl (xmlns "http://schemas.devexpress.com/winfx/2008/xaml/grid"):
 * a working data grid over WPF's DataGrid. It shows ItemsSource in the Columns given (in XAML as
 * <dxg:GridControl.Columns> or as direct content), or in columns made from the items' properties
 * when AutoGenerateColumns asks for it. SelectedItem, CurrentItem (the focused row) and
 * SelectedItems (a bound list kept equal to the selection, both ways) follow the DataGrid. A
 * right click focuses and selects the row under the mouse, so a context menu acts on it. A double
 * click on a row raises the TableView's RowDoubleClick. Cells of properties without a setter are
 * not edited; View.AllowEditing = false makes the whole grid read-only. The user can sort by a
 * column and drag columns to reorder them (which renumbers VisibleIndex). The view's SearchString
 * shows only the rows that hold it in the text of a visible column; the filter is set on the rows'
 * default collection view, so other lists bound to the same collection show the same rows. There
 * is no grouping, search panel or column chooser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// How columns are made from the items' properties.
    /// </summary>
    public enum AutoGenerateColumnsMode
    {
        /// <summary>No columns are made.</summary>
        None,
        /// <summary>Columns are made only when the grid has none.</summary>
        KeepOld,
        /// <summary>A column is added for every property without one.</summary>
        AddNew,
        /// <summary>The columns are replaced by one per property.</summary>
        RemoveOld
    }

    /// <summary>
    /// A data grid.
    /// </summary>
    [ContentProperty("Columns")]
    public class GridControl : Decorator
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            "CurrentItem", typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentItemChanged));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(GridControl), new PropertyMetadata(null, OnSelectedItemsChanged));

        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            "AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(GridControl),
            new PropertyMetadata(AutoGenerateColumnsMode.None, OnItemsSourceChanged));

        private static readonly DependencyPropertyKey ColumnsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Columns", typeof(GridColumnCollection), typeof(GridControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ColumnsProperty = ColumnsPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(DataViewBase), typeof(GridControl), new PropertyMetadata(null, OnViewChanged));

        private readonly DataGrid dataGrid;

        /// <summary>
        /// The columns the grid currently shows, to drop their owner when they leave.
        /// </summary>
        private readonly List<GridColumn> shownColumns = new List<GridColumn>();

        /// <summary>
        /// While true, changes are being copied between this grid and the DataGrid or the bound
        /// SelectedItems list, and are not copied back.
        /// </summary>
        private bool syncing;

        /// <summary>
        /// The search's filter on the rows' view, and the filter the view had before it.
        /// </summary>
        private Predicate<object> searchFilter;
        private Predicate<object> sourceFilter;

        public GridControl()
        {
            dataGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false
            };
            dataGrid.SelectionChanged += DataGrid_SelectionChanged;
            dataGrid.CurrentCellChanged += DataGrid_CurrentCellChanged;
            dataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;
            dataGrid.PreviewMouseRightButtonDown += DataGrid_PreviewMouseRightButtonDown;
            dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            dataGrid.BeginningEdit += DataGrid_BeginningEdit;
            Child = dataGrid;

            var columns = new GridColumnCollection();
            ((INotifyCollectionChanged)columns).CollectionChanged += (sender, e) => RebuildColumns();
            SetValue(ColumnsPropertyKey, columns);
            View = new TableView();
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The selected row's object (the first one when several are selected).
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The focused row's object.
        /// </summary>
        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        /// <summary>
        /// A list kept equal to the selected rows' objects: the grid fills it when the user selects,
        /// and selects what is put into it.
        /// </summary>
        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get { return (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public GridColumnCollection Columns
        {
            get { return (GridColumnCollection)GetValue(ColumnsProperty); }
        }

        /// <summary>
        /// The view; a TableView unless another is set.
        /// </summary>
        public DataViewBase View
        {
            get { return (DataViewBase)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        /// <summary>
        /// Reads the rows from ItemsSource again, for sources that do not report their changes.
        /// </summary>
        public void RefreshData()
        {
            // Refresh throws while a row is being edited, so the edit is finished first.
            dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            dataGrid.Items.Refresh();
        }

        /// <summary>
        /// The focused row's object, or the selected one when no row has had the focus.
        /// </summary>
        public object GetFocusedRow()
        {
            return dataGrid.CurrentItem ?? dataGrid.SelectedItem;
        }

        #region Columns

        internal void OnColumnChanged(GridColumn column, DependencyProperty property)
        {
            if (syncing)
            {
                return;
            }

            if (property == GridColumn.VisibleProperty || property == GridColumn.VisibleIndexProperty)
            {
                ArrangeColumns(column);
            }
            else
            {
                RebuildColumns();
            }
        }

        /// <summary>
        /// Makes a DataGrid column for every column, in the order of Columns.
        /// </summary>
        private void RebuildColumns()
        {
            foreach (GridColumn column in shownColumns.Except(Columns))
            {
                column.Owner = null;
                column.DataGridColumn = null;
            }

            shownColumns.Clear();
            dataGrid.Columns.Clear();
            foreach (GridColumn column in Columns)
            {
                column.Owner = this;
                column.DataGridColumn = CreateDataGridColumn(column);
                shownColumns.Add(column);
                dataGrid.Columns.Add(column.DataGridColumn);
            }

            ArrangeColumns(null);
        }

        private static DataGridColumn CreateDataGridColumn(GridColumn column)
        {
            DataGridColumn result;
            if (column.CellTemplate != null || column.CellTemplateSelector != null)
            {
                result = new CellDataColumn(column);
            }
            else
            {
                result = new DataGridTextColumn
                {
                    Binding = string.IsNullOrEmpty(column.FieldName) ? null
                        : column.Descriptor != null ? new Binding { Path = new PropertyPath("(0)", column.Descriptor) }
                        : new Binding(column.FieldName) { ValidatesOnDataErrors = true }
                };
            }

            BindingOperations.SetBinding(result, DataGridColumn.HeaderProperty,
                new Binding(nameof(GridColumn.Header)) { Source = column, TargetNullValue = column.FieldName });
            return result;
        }

        /// <summary>
        /// Numbers the visible columns 0, 1, ... and gives hidden ones -1. Columns without a
        /// VisibleIndex keep the order of Columns; those with one are put at it, and last the moved
        /// column (if any) at its VisibleIndex, or at the end when it has none.
        /// </summary>
        private void ArrangeColumns(GridColumn moved)
        {
            List<GridColumn> visible = Columns.Where(x => x.Visible && x != moved).ToList();
            List<GridColumn> order = visible.Where(x => x.VisibleIndex < 0).ToList();
            foreach (GridColumn column in visible.Where(x => x.VisibleIndex >= 0).OrderBy(x => x.VisibleIndex))
            {
                order.Insert(Math.Min(column.VisibleIndex, order.Count), column);
            }

            if (moved != null && moved.Visible)
            {
                order.Insert(moved.VisibleIndex < 0 ? order.Count : Math.Min(moved.VisibleIndex, order.Count), moved);
            }

            ShowOrder(order);
        }

        private void ShowOrder(List<GridColumn> order)
        {
            syncing = true;
            int displayIndex = 0;
            foreach (GridColumn column in order.Concat(Columns.Except(order)))
            {
                bool visible = order.Contains(column);
                column.SetCurrentValue(GridColumn.VisibleIndexProperty, visible ? displayIndex : -1);
                column.DataGridColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                column.DataGridColumn.DisplayIndex = displayIndex++;
            }

            syncing = false;
            View?.SetVisibleColumns(order);
            ApplySearch();
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            ShowOrder(Columns.Where(x => x.Visible).OrderBy(x => x.DataGridColumn.DisplayIndex).ToList());
        }

        private void GenerateColumns()
        {
            AutoGenerateColumnsMode mode = AutoGenerateColumns;
            var items = ItemsSource as IEnumerable;
            if (mode == AutoGenerateColumnsMode.None || items == null || (mode == AutoGenerateColumnsMode.KeepOld && Columns.Count > 0))
            {
                return;
            }

            // A typed list (a DataView of a DataTable) names its own columns, even with no rows;
            // else the item type comes from IEnumerable<T>, else from the first item.
            var typedList = items as ITypedList;
            Type itemType = typedList != null ? null : items.GetType().GetInterfaces().Concat(new[] { items.GetType() })
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(x => x.GetGenericArguments()[0])
                .FirstOrDefault(x => x != typeof(object))
                ?? items.Cast<object>().FirstOrDefault()?.GetType();
            if (typedList == null && itemType == null)
            {
                return;
            }

            if (mode == AutoGenerateColumnsMode.RemoveOld)
            {
                Columns.Clear();
            }

            var properties = typedList != null ? typedList.GetItemProperties(null) : TypeDescriptor.GetProperties(itemType);
            foreach (PropertyDescriptor property in properties.Cast<PropertyDescriptor>().Where(x => x.IsBrowsable))
            {
                if (Columns[property.Name] == null)
                {
                    // Such columns are bound through their descriptor, as their names need not be
                    // valid binding paths.
                    Columns.Add(new GridColumn { FieldName = property.Name, Header = property.DisplayName, Descriptor = typedList != null ? property : null });
                }
            }
        }

        #endregion

        #region Rows and selection

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            grid.GenerateColumns();
            grid.dataGrid.ItemsSource = grid.ItemsSource as IEnumerable;
            grid.ApplySearch();

            // A selection bound before the rows came is made now.
            if (grid.SelectedItems?.Count > 0)
            {
                grid.SelectBoundItems();
            }
            else if (grid.SelectedItem != null)
            {
                grid.dataGrid.SelectedItem = grid.SelectedItem;
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            if (!grid.syncing && !Equals(grid.dataGrid.SelectedItem, e.NewValue))
            {
                grid.dataGrid.SelectedItem = e.NewValue;
                if (grid.dataGrid.SelectedItem != null)
                {
                    grid.dataGrid.ScrollIntoView(grid.dataGrid.SelectedItem);
                }
            }
        }

        private static void OnCurrentItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Focusing a row from outside also selects it, as in a grid with single selection.
            var grid = (GridControl)d;
            if (!grid.syncing && !Equals(grid.dataGrid.CurrentItem, e.NewValue))
            {
                grid.dataGrid.CurrentItem = e.NewValue;
                grid.SetCurrentValue(SelectedItemProperty, e.NewValue);
            }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            if (e.OldValue is INotifyCollectionChanged oldList)
            {
                oldList.CollectionChanged -= grid.SelectedItems_CollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newList)
            {
                newList.CollectionChanged += grid.SelectedItems_CollectionChanged;
            }

            // A list that comes empty gets the current selection; one with items selects them.
            if (grid.SelectedItems?.Count > 0)
            {
                grid.SelectBoundItems();
            }
            else if (grid.SelectedItems != null)
            {
                grid.syncing = true;
                foreach (object item in grid.dataGrid.SelectedItems)
                {
                    grid.SelectedItems.Add(item);
                }

                grid.syncing = false;
            }
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!syncing)
            {
                SelectBoundItems();
            }
        }

        /// <summary>
        /// Selects in the DataGrid the rows the bound SelectedItems list holds.
        /// </summary>
        private void SelectBoundItems()
        {
            syncing = true;
            dataGrid.SelectedItems.Clear();
            foreach (object item in SelectedItems.Cast<object>().Where(dataGrid.Items.Contains).ToList())
            {
                dataGrid.SelectedItems.Add(item);
            }

            SetCurrentValue(SelectedItemProperty, dataGrid.SelectedItem);
            syncing = false;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event also bubbles up from selectors inside the cells.
            if (e.OriginalSource != dataGrid || syncing)
            {
                return;
            }

            syncing = true;
            SetCurrentValue(SelectedItemProperty, dataGrid.SelectedItem);
            if (SelectedItems != null)
            {
                foreach (object item in e.RemovedItems)
                {
                    SelectedItems.Remove(item);
                }

                foreach (object item in e.AddedItems.Cast<object>().Where(x => !SelectedItems.Contains(x)))
                {
                    SelectedItems.Add(item);
                }
            }

            syncing = false;
        }

        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            syncing = true;
            SetCurrentValue(CurrentItemProperty, dataGrid.CurrentItem);
            syncing = false;
        }

        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = FindRow(e.OriginalSource as DependencyObject);
            if (row != null)
            {
                if (!row.IsSelected)
                {
                    dataGrid.SelectedItem = row.Item;
                }

                dataGrid.CurrentItem = row.Item;
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = FindRow(e.OriginalSource as DependencyObject);
            if (row != null)
            {
                (View as TableView)?.OnRowDoubleClick(row.Item);
            }
        }

        /// <summary>
        /// The row that holds the element, or null (for a header, or outside the rows).
        /// </summary>
        private static DataGridRow FindRow(DependencyObject element)
        {
            while (element != null && !(element is DataGridRow))
            {
                element = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return (DataGridRow)element;
        }

        /// <summary>
        /// Cancels editing a cell whose property cannot be set.
        /// </summary>
        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            string fieldName = Columns.FirstOrDefault(x => x.DataGridColumn == e.Column)?.FieldName;
            e.Cancel = string.IsNullOrEmpty(fieldName) || !CanSet(e.Row.Item, fieldName);
        }

        /// <summary>
        /// True when the property at the end of the path exists on the item and has a setter.
        /// </summary>
        private static bool CanSet(object item, string path)
        {
            PropertyDescriptor property = null;
            foreach (string name in path.Split('.'))
            {
                if (property != null)
                {
                    item = property.GetValue(item);
                }

                property = item == null ? null : TypeDescriptor.GetProperties(item)[name];
                if (property == null)
                {
                    return false;
                }
            }

            return !property.IsReadOnly;
        }

        #endregion

        #region View

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            if (e.OldValue is DataViewBase oldView)
            {
                oldView.Grid = null;
            }

            if (e.NewValue is DataViewBase newView)
            {
                newView.Grid = grid;
                newView.SetVisibleColumns(grid.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).ToList());
            }

            grid.ApplyViewOptions();
            grid.ApplySearch();
        }

        /// <summary>
        /// Applies the view's options to the DataGrid.
        /// </summary>
        internal void ApplyViewOptions()
        {
            dataGrid.IsReadOnly = View != null && !View.AllowEditing;
        }

        /// <summary>
        /// Shows only the rows that hold the view's SearchString, or every row when it is empty. A
        /// filter the rows' view has of its own (the database's filtered lists hide deleted items)
        /// stays in force.
        /// </summary>
        internal void ApplySearch()
        {
            if (dataGrid.Items.Filter != searchFilter)
            {
                sourceFilter = dataGrid.Items.Filter;
            }

            string text = View?.SearchString;
            if (string.IsNullOrEmpty(text))
            {
                searchFilter = null;
                if (dataGrid.Items.Filter != sourceFilter)
                {
                    dataGrid.Items.Filter = sourceFilter;
                }

                return;
            }

            Predicate<object> own = sourceFilter;
            List<string> fields = Columns.Where(x => x.Visible && !string.IsNullOrEmpty(x.FieldName)).Select(x => x.FieldName).ToList();
            searchFilter = row => (own == null || own(row)) && fields.Any(x => CellText(row, x).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
            dataGrid.Items.Filter = searchFilter;
        }

        /// <summary>
        /// The text of the value at the property path (e.g. "Item.FullName") of the row.
        /// </summary>
        private static string CellText(object row, string path)
        {
            object value = row;
            foreach (string name in path.Split('.'))
            {
                if (value == null)
                {
                    break;
                }

                value = TypeDescriptor.GetProperties(value)[name]?.GetValue(value);
            }

            return value?.ToString() ?? string.Empty;
        }

        #endregion

        /// <summary>
        /// A column of templated cells: each shows its column's template over an EditGridCellData.
        /// The cells are not edited; controls inside the template still work.
        /// </summary>
        private sealed class CellDataColumn : DataGridColumn
        {
            private readonly GridColumn column;

            public CellDataColumn(GridColumn column)
            {
                this.column = column;
                IsReadOnly = true;
                SortMemberPath = column.FieldName;
            }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                return new ContentPresenter
                {
                    Content = new EditGridCellData(dataItem, column.FieldName),
                    ContentTemplate = column.CellTemplate,
                    ContentTemplateSelector = column.CellTemplateSelector
                };
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                return GenerateElement(cell, dataItem);
            }
        }
    }
}
