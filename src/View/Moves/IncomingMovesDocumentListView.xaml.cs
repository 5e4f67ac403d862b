/*
 * The list of incoming shipments received from GISM. A row double-click opens the document through
 * the view model's SelectCommand, as the button above the grid does.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.View.Moves
{
    /// <summary>
    /// Логика взаимодействия для IncomingMovesDocumentListView.xaml
    /// </summary>
    public partial class IncomingMovesDocumentListView : UserControl, IIncomingMovesDocumentListView
    {
        public IncomingMovesDocumentListView()
        {
            InitializeComponent();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var vm = DataContext as IncomingMovesDocumentListViewModel;
            vm?.SelectCommand?.Execute(e.Row);
        }
    }
}
