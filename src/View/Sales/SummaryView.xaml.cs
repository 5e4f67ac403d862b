/*
 * The sales summary: goods sold in a period, grouped by model, for one store or all. The filters
 * and the grid are bound to SummaryViewModel.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl, ISummaryView
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
