/*
 * A movement document screen. Print hands the grid's view to PrintHelper with the title "Документ
 * перемещения"; the rest is declared in markup.
 */
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;

using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Store
{
    public partial class AddStoreMovement : UserControl, IStoreMovement, IView, IPrintableView
    {
        public AddStoreMovement()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View,"Документ перемещения");
        }
    }
}
