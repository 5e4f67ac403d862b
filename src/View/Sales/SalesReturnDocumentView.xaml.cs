/*
 * A sales return document screen with a grid that prints under the title "Возврат". On load it
 * puts the keyboard focus in the date box.
 */
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;

using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для SalesReturnDocumentView.xaml
    /// </summary>
    public partial class SalesReturnDocumentView : UserControl, ISalesReturnDocument, IPrintableView
    {
        public SalesReturnDocumentView()
        {
            InitializeComponent();
        }

        private void SalesReturnDocumentView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focusing first and then setting the selection length to zero leaves the caret in the
            // date box with no text selected, so typing does not replace a selection.
            tbDate.Focus();
            tbDate.SelectionLength = 0;
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View, "Возврат");
        }
    }
}
