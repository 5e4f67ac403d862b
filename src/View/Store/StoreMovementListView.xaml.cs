/*
 * Lists store movement documents in a grid and prints them by handing the grid's view to
 * PrintHelper with the title "Документы перемещения". The constructor only loads the markup.
 */
using System.Waf.Applications;
using System.Windows.Controls;

using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Store
{
    /// <summary>
    /// Логика взаимодействия для StoreMovementListView.xaml
    /// </summary>
    public partial class StoreMovementListView : UserControl, IStoreMovementListView, IPrintableView
    {
        public StoreMovementListView()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View,"Документы перемещения");
        }
    }
}
