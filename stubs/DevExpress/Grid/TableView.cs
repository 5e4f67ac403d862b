/*
 * Stand-in for DevExpress.Xpf.Grid's views (DataViewBase, GridViewBase, TableView): the object in
 * GridControl.View that holds how the grid shows its rows. Here it holds the options the program
 * sets and reads, VisibleColumns (a new list each time the visible columns or their order change,
 * so a DependencyPropertyDescriptor value-changed handler hears of it) and the RowDoubleClick event.
 * AllowEditing makes the grid read-only when false. SearchString leaves only the rows where the text
 * of a visible column holds it (ignoring case), as the search of the real grid does with its panel
 * hidden. ShowGroupPanel and ShowSearchPanelMode are kept and read back but change nothing on
 * screen: this grid has no group or search panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// When the search panel is shown.
    /// </summary>
    public enum ShowSearchPanelMode
    {
        Default,
        Always,
        Never
    }

    /// <summary>
    /// The base of the grid's views.
    /// </summary>
    public abstract class DataViewBase : Freezable
    {
        private static readonly DependencyPropertyKey VisibleColumnsPropertyKey = DependencyProperty.RegisterReadOnly(
            "VisibleColumns", typeof(IList<GridColumn>), typeof(DataViewBase), new PropertyMetadata(new ReadOnlyCollection<GridColumn>(new GridColumn[0])));

        public static readonly DependencyProperty VisibleColumnsProperty = VisibleColumnsPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ShowSearchPanelModeProperty = DependencyProperty.Register(
            "ShowSearchPanelMode", typeof(ShowSearchPanelMode), typeof(DataViewBase), new PropertyMetadata(ShowSearchPanelMode.Default));

        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true, OnAllowEditingChanged));

        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(
            "SearchString", typeof(string), typeof(DataViewBase), new PropertyMetadata(null, OnSearchStringChanged));

        /// <summary>
        /// The visible columns in their order on screen.
        /// </summary>
        public IList<GridColumn> VisibleColumns
        {
            get { return (IList<GridColumn>)GetValue(VisibleColumnsProperty); }
        }

        public ShowSearchPanelMode ShowSearchPanelMode
        {
            get { return (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); }
            set { SetValue(ShowSearchPanelModeProperty, value); }
        }

        /// <summary>
        /// Whether the cells can be edited; true by default.
        /// </summary>
        public bool AllowEditing
        {
            get { return (bool)GetValue(AllowEditingProperty); }
            set { SetValue(AllowEditingProperty, value); }
        }

        /// <summary>
        /// The text searched for in the rows; empty shows every row.
        /// </summary>
        public string SearchString
        {
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }

        /// <summary>
        /// The grid this view belongs to.
        /// </summary>
        public GridControl Grid { get; internal set; }

        /// <summary>
        /// Sets VisibleColumns to the given columns unless it already holds them in that order.
        /// </summary>
        internal void SetVisibleColumns(IList<GridColumn> columns)
        {
            if (!VisibleColumns.SequenceEqual(columns))
            {
                SetValue(VisibleColumnsPropertyKey, new ReadOnlyCollection<GridColumn>(columns.ToList()));
            }
        }

        private static void OnAllowEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataViewBase)d).Grid?.ApplyViewOptions();
        }

        private static void OnSearchStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataViewBase)d).Grid?.ApplySearch();
        }
    }

    /// <summary>
    /// The base of the views that show rows in columns.
    /// </summary>
    public abstract class GridViewBase : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(
            "ShowGroupPanel", typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }
    }

    /// <summary>
    /// The table view: rows under column headers. A grid without a view gets one.
    /// </summary>
    public class TableView : GridViewBase
    {
        /// <summary>
        /// Raised when a row is double-clicked; the event data holds the row's object.
        /// </summary>
        public event RowDoubleClickEventHandler RowDoubleClick;

        internal void OnRowDoubleClick(object row)
        {
            RowDoubleClick?.Invoke(this, new RowDoubleClickEventArgs(row));
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TableView();
        }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    /// <summary>
    /// The data of RowDoubleClick.
    /// </summary>
    public class RowDoubleClickEventArgs : EventArgs
    {
        public RowDoubleClickEventArgs(object row)
        {
            Row = row;
        }

        /// <summary>
        /// The object of the double-clicked row.
        /// </summary>
        public object Row { get; }
    }
}
