/*
 * Code-behind for the today's transactions view, which loads its XAML layout and turns grid row
 * double-clicks into calls of the view model's select command.
 */
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Interaction logic for TodaysTransactionView.xaml
    /// </summary>
    public partial class TodaysTransactionView : ITodaysTransactionView
    {
        public TodaysTransactionView()
        {
            InitializeComponent();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // The as-cast leaves vm null for any other DataContext, so the click then does
            // nothing.
            var vm = DataContext as TodaysTransactionsViewModel;
            if (vm != null)
                vm.SelectCommand.Execute(e.Row);
        }
    }
}
