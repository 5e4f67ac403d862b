/*
 * Code-behind for the sales register view that builds the XAML layout and forwards grid row
 * double-clicks to the view model's select command.
 */
using System.ComponentModel.Design;
using System.Windows;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    public partial class SalesReestrView : ISalesReestrView
    {
        public SalesReestrView()
        {
            InitializeComponent();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // If the DataContext is not a SalesReestrViewModel the double-click is ignored;
            // otherwise the clicked row is passed as the command parameter.
            var vm = DataContext as SalesReestrViewModel;
            if (vm != null)
                vm.SelectCommand.Execute(e.Row);
        }
    }
}
