/*
 * The list of wholesale shipments. A row double-click opens the document through the view
 * model's SelectCommand, as the buttons above the grid do.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.View.Moves
{
    /// <summary>
    /// Логика взаимодействия для MovesDocumentListView.xaml
    /// </summary>
    public partial class MovesDocumentListView : UserControl, IMovesDocumentListView
    {
        public MovesDocumentListView()
        {
            InitializeComponent();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var vm = DataContext as MovesDocumentListViewModel;
            vm?.SelectCommand?.Execute(e.Row);
        }
    }
}
