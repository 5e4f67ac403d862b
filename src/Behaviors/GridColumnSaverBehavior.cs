/*
 * Remembers which columns of a DevExpress GridControl are visible, and at what position, across
 * unload and reload, and can hide a configured set of columns on demand. When the grid loads, the
 * text in SettingsField is split into a prefix of column records and a layout passed to
 * GridHelper.LoadView. On unload, the records and the GridHelper.SaveView output are written back
 * to that same property. In between, a handler on the view's VisibleColumns keeps InternalList in
 * step with what the user shows, hides or reorders, and toggling IsEnable hides the ColumnList
 * columns or restores them, with inSwitch muting that handler while it does so.
 */
namespace Alnotor.RFID.KIZ.WPF.Behaviors
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using DevExpress.Xpf.Grid;
    using Helpers;
    using System;
    using System.Windows.Interactivity;

    public class GridColumnSaverBehavior : Behavior<GridControl>
    {
        /// <summary>
        /// Default false. Changes go through OnEnabledChanged, which applies the new state at once
        /// if the behavior is already attached.
        /// </summary>
        public static readonly DependencyProperty IsEnableProperty = DependencyProperty.Register(
            "IsEnable",
            typeof (bool),
            typeof (GridColumnSaverBehavior),
            new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Holds the persisted text in both directions: it is read on Loaded and overwritten on
        /// Unloaded. The empty default loads nothing, so the currently visible columns seed
        /// InternalList.
        /// </summary>
        public static readonly DependencyProperty SettingsFieldProperty = DependencyProperty.Register(
            "SettingsField",
            typeof (string),
            typeof (GridColumnSaverBehavior),
        new PropertyMetadata(""));

        /// <summary>
        /// Registered with no default, because the constructor gives each instance its own list; a
        /// list given as the metadata default would be one object shared by every behavior.
        /// </summary>
        private static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            "ColumnList",
            typeof (List<SaveGridColumn>),
            typeof (GridColumnSaverBehavior));

        /// <summary>
        /// True only while Enable is changing column visibility, so View_VisibleColumnsChanged
        /// ignores the changes that Enable makes itself.
        /// </summary>
        internal bool inSwitch = false;

        /// <summary>
        /// Maps a field name to the last known visible index for each column the user has visible;
        /// a column hidden by the user is removed, so a missing key means hidden.
        /// </summary>
        protected readonly Dictionary<string, SaveGridColumn> InternalList = new Dictionary<string, SaveGridColumn>();


        public GridColumnSaverBehavior()
        {
            SetValue(ColumnProperty, new List<SaveGridColumn>());
        }

        /// <summary>
        /// Read-only wrapper: items are added to the list the constructor created, and the list is
        /// never replaced.
        /// </summary>
        public List<SaveGridColumn> ColumnList
        {
            get { return (List<SaveGridColumn>) GetValue(ColumnProperty); }
        }

        public bool IsEnable
        {
            get { return (bool) GetValue(IsEnableProperty); }
            set { this.SetValue(IsEnableProperty, value); }
        }

        public string SettingsField
        {
            get { return (string)GetValue(SettingsFieldProperty); }
            set { this.SetValue(SettingsFieldProperty, value); }
        }

        #region Override

        /// <summary>
        /// Nothing is read on attach; the work waits for Loaded, when the grid's columns and view
        /// are in place.
        /// </summary>
        protected override void OnAttached()
        {
            this.AssociatedObject.Loaded += Grid_Loaded;
            this.AssociatedObject.Unloaded += Grid_Unloaded;
            base.OnAttached();
        }

        #endregion

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (GridColumnSaverBehavior) d;
            // Before attachment there is no grid to change; Grid_Loaded calls Enable later and
            // applies whatever value is current then.
            if (behavior.AssociatedObject == null) return;
            Enable(behavior);
        }

        private static void Enable(GridColumnSaverBehavior obj)
        {
            obj.inSwitch = true;
            foreach (SaveGridColumn column in obj.ColumnList)
            {
                // Any exception, such as one from a name that does not resolve to a usable grid
                // column, is swallowed so the remaining columns are still processed.
                try
                {
                    if (obj.IsEnable)
                    {
                        // Columns are only hidden here; their InternalList entries are left as
                        // they were, so turning IsEnable off can put them back.
                        obj.AssociatedObject.Columns[column.Name].Visible = false;
                    }
                    else
                    {
                        // Если в сетке в настройка колонки, то восстанавливаем их видимость
                        if (obj.InternalList.ContainsKey(column.Name))
                        {
                            // A column absent from InternalList was not visible before, so it
                            // stays hidden. Example: if InternalList holds Price with index 3,
                            // Price is shown again at visible index 3.
                            obj.AssociatedObject.Columns[column.Name].Visible = true;
                            obj.AssociatedObject.Columns[column.Name].VisibleIndex =
                                obj.InternalList[column.Name].VisibleIndex;
                        }
                    }
                }
                catch
                {
                }
            }

            obj.inSwitch = false;
            // Called directly once the switch is over, so InternalList picks up the visible state
            // the toggle left behind.
            obj.View_VisibleColumnsChanged(null, null);
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes from the current view; Grid_Loaded subscribes again on the next load.
            DependencyPropertyDescriptor
                     .FromProperty(GridViewBase.VisibleColumnsProperty, typeof(GridViewBase))
                     .RemoveValueChanged(this.AssociatedObject.View, this.View_VisibleColumnsChanged);
            // Each entry becomes Name;Index|. Example: Price at 0 and Qty at 2 give
            // "Price;0|Qty;2|", and the layout text follows straight after it.
            string interr = InternalList.Aggregate("", (string current, KeyValuePair<string, SaveGridColumn> item) => current + (item.Value.Name + ";" + item.Value.VisibleIndex + "|"));
          this.SettingsField = interr + GridHelper.SaveView(this.AssociatedObject);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts from scratch on each load, so records from an earlier load do not linger.
            InternalList.Clear();
            //инициализируем
            string xml = this.SettingsField;
            if (!string.IsNullOrEmpty(xml))
            {
                var pos = xml.IndexOf("<XtraSerializer");
                // The prefix is read only when the marker appears after position 0. With no
                // marker, or with the marker at the very start, the whole text is treated as
                // layout.
                if (pos > 0)
                {

                    // The trailing | leaves an empty last item, which has no second part and fails
                    // inside the try. A duplicate name or a non-numeric index fails the same way,
                    // and each such item is skipped.
                    var codes = xml.Substring(0, pos).Split('|');
                    foreach (var item in codes)
                    {
                        var subitems = item.Split(';');
                        try
                        {
                            this.InternalList.Add(subitems[0], new SaveGridColumn() { Name = subitems[0], VisibleIndex = Convert.ToInt32(subitems[1]) });
                        }
                        catch
                        {
                        }
                    }
                    GridHelper.LoadView(this.AssociatedObject, xml.Substring(pos));
                }
                else {
                    GridHelper.LoadView(this.AssociatedObject, xml);
                }
            }

            // Заполняем список, если он пуст
            if (this.InternalList.Count == 0)
            {
                // With nothing saved, the columns visible after the layout load become the
                // baseline. Columns with an empty field name are never tracked.
                var visibleCollections = this.AssociatedObject.Columns.Where(x => !string.IsNullOrEmpty(x.FieldName) && x.Visible);
                foreach (var col in visibleCollections)
                    this.InternalList.Add(col.FieldName, new SaveGridColumn() { Name = col.FieldName, VisibleIndex = col.VisibleIndex });
            }

            #region watch visible changed

            // The handler is added on every load and removed on unload.
            var visibleColumnsDescriptor = DependencyPropertyDescriptor
                     .FromProperty(GridViewBase.VisibleColumnsProperty, typeof(GridViewBase));
            // Removing before adding keeps a single subscription even when the grid loads again
            // without an unload in between.
            visibleColumnsDescriptor.RemoveValueChanged(this.AssociatedObject.View, this.View_VisibleColumnsChanged);
            visibleColumnsDescriptor.AddValueChanged(this.AssociatedObject.View, this.View_VisibleColumnsChanged);
            #endregion

           

            // Applies the current IsEnable only now, after the columns and the saved layout exist;
            // this also resyncs InternalList.
            Enable(this);
        }

        private void View_VisibleColumnsChanged(object sender, EventArgs e)
        {
            if (inSwitch) return;

            var cols = this.AssociatedObject.Columns.Where(x => !string.IsNullOrEmpty(x.FieldName));
            // Example: the user moves Qty to index 1, so its entry becomes 1; hides Price, so
            // Price is removed; shows Note at 4, so Note is added with 4.
            foreach (var col in cols)
            {
                // Этот код на ViewModel, поэтому игнорить
                if (this.IsEnable && this.ColumnList.Any(x => x.Name == col.FieldName)) continue;

                // Добавляем колонку в список
                if (!this.InternalList.ContainsKey(col.FieldName))
                {
                    // A hidden column that was never recorded is not added, so InternalList holds
                    // only visible columns.
                    if (col.Visible)
                        this.InternalList.Add(col.FieldName, new SaveGridColumn() { Name = col.FieldName, VisibleIndex = col.VisibleIndex });
                }
                else
                {
                    // Изменяем или удаляем колонку
                    if (col.Visible)
                        this.InternalList[col.FieldName].VisibleIndex = col.VisibleIndex;
                    else
                        this.InternalList.Remove(col.FieldName);
                }
            }
        }

    }

    /// <summary>
    /// Pairs a column's field name with its visible index; entries in ColumnList are looked up by
    /// Name only.
    /// </summary>
    public class SaveGridColumn
    {
        public string Name { get; set; }
        public int VisibleIndex { get; set; }
    }

}
