/*
 * Code-behind for the unmarking write-off document screen. On load it puts the caret in the date
 * box, and Print sends the grid to PrintHelper under the title "Списание".
 */
namespace Alnotor.RFID.KIZ.WPF.View.KIZ
{
    using System.Windows;
    using System.Windows.Controls;

    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ;

    /// <summary>
    /// Interaction logic for UnMarkingRejectDocumentView.xaml, формирование документа расформирования.
    /// </summary>
    public partial class UnMarkingRejectDocumentView : UserControl, IUnMarkingRejectDocumentView
    {
        public UnMarkingRejectDocumentView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on the control's Loaded event, so the date box is focused after layout. A
        /// SelectionLength of 0 keeps the existing date from being selected.
        /// </summary>
        private void NewSalesDocumentView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.tbDate.Focus();
            this.tbDate.SelectionLength = 0;
        }

        public void Print()
        {
            PrintHelper.PrintGrid(this.grid.View, "Списание");
        }
    }
}
