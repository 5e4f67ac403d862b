/*
 * The register of sale returns: a grid of return documents with the store filter. A row
 * double-click opens the document through the view model's SelectCommand.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для SalesReturnReestrView.xaml
    /// </summary>
    public partial class SalesReturnReestrView : UserControl, ISalesReturnReestrView
    {
        public SalesReturnReestrView()
        {
            InitializeComponent();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var vm = DataContext as SalesReturnReestrViewModel;
            vm?.SelectCommand?.Execute(e.Row);
        }
    }
}
