/*
 * A store list screen built around a grid. Printing passes the grid's view to PrintHelper with the
 * title "Магазины", and the constructor only loads the markup.
 */
using System.Waf.Applications;
using System.Windows.Controls;

using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;

namespace Alnotor.RFID.KIZ.WPF.View.Store
{
    /// <summary>
    /// Логика взаимодействия для StoreList.xaml
    /// </summary>
    public partial class StoreListView : UserControl, IStoreList, IPrintableView
    {
        public StoreListView()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View,"Магазины");
        }
    }
}
