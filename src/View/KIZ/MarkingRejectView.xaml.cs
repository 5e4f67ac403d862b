/*
 * Code-behind for a grid-only marking write-off view that exposes printing through
 * IMarkingRejectView.
 */
namespace Alnotor.RFID.KIZ.WPF.View.KIZ
{
    using System.Windows.Controls;

    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;


    /// <summary>
    /// Interaction logic for MarkingRejectView.xaml, формирование документа маркировки.
    /// </summary>
    public partial class MarkingRejectView : UserControl, IMarkingRejectView
    {
        public MarkingRejectView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Prints whatever the grid's view currently shows, under the title "Списание".
        /// </summary>
        public void Print()
        {
            PrintHelper.PrintGrid(this.grid.View, "Списание");
        }
    }
}
