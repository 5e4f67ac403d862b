/*
 * A retail sale document shown in the sales workspace. Everything is bound to
 * NewSalesDocumentViewModel; the scanner box, the RFID reader and the field check are behaviours
 * in the markup.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для NewSalesDocumentView.xaml
    /// </summary>
    public partial class NewSalesDocumentView : UserControl, INewSalesDocument, IPrintableView
    {
        public NewSalesDocumentView()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View, "Продажа");
        }
    }
}
