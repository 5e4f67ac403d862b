/*
 * Shows warehouse stock in a grid, prints it, and keeps a group-panel toggle button matched to the
 * grid. On load it resyncs the toggle and subscribes to the data context's property changes, and
 * it repeats the resync whenever ViewMode changes. Unloading detaches that handler. The toggle's
 * Checked and Unchecked handlers write the grid view's ShowGroupPanel, and the resync reads that
 * flag back into the button.
 */
using System.ComponentModel;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Grid;

using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Interaction logic for Warehouse.xaml
    /// </summary>
    public partial class Warehouse : UserControl, IWarehouse, IView, IPrintableView
    {
        /// <summary>
        /// Kept from load time so unloading detaches from the same object it subscribed to, even if
        /// DataContext has changed in between.
        /// </summary>
        INotifyPropertyChanged _dataPropertyChanged;

        public Warehouse()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View,"Склад");
        }

        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Hands the row focused at click time to the menu item as its command parameter.
                menuItem.CommandParameter = grid.GetFocusedRow();
            }
        }

        public GridViewBase GridView
        {
            // Null when the grid's view is not a GridViewBase, which is why every caller checks it
            // before use.
            get { return grid.View as GridViewBase; }
        }

        #region Обработка смены режима
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            OnSwitchView();
            _dataPropertyChanged = this.DataContext as INotifyPropertyChanged;
            if (_dataPropertyChanged != null)
            {
                _dataPropertyChanged.PropertyChanged += _dataPropertyChanged_PropertyChanged;
            }
        }

        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_dataPropertyChanged != null)
            {
                _dataPropertyChanged.PropertyChanged -= _dataPropertyChanged_PropertyChanged;
            }
        }

        void _dataPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ViewMode")
            {
                OnSwitchView();
            }
        }
        
        private void OnSwitchView()
        {
            if (GridView != null)
            {
                // The toggle is set from the view rather than the other way round, so after a mode
                // switch the button shows what the view actually displays.
                tbShowGroupPanel.IsChecked = GridView.ShowGroupPanel;
            }

            // These setting should remain the same but with WPF MVVM, they get reseted when switch mode, so need to set values again
            grid.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
        }
        #endregion

        #region Кнопки управления видом
        private void tbShowGroupPanel_Checked(object sender, RoutedEventArgs e)
        {
            if (GridView != null)
            {
                GridView.ShowGroupPanel = true;
            }
        }

        private void tbShowGroupPanel_Unchecked(object sender, RoutedEventArgs e)
        {
            if (GridView != null)
            {
                GridView.ShowGroupPanel = false;
            }
        }
        #endregion

    }
}
