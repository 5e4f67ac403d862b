/*
 * Code-behind for the marking write-off document screen. On load it puts the caret in the date
 * box, and Print sends the grid to PrintHelper under the title "Списание".
 */
namespace Alnotor.RFID.KIZ.WPF.View.KIZ
{
    using System.Windows;
    using System.Windows.Controls;

    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ;

    /// <summary>
    /// Interaction logic for MarkingRejectDocumentView.xaml, формирование документа маркировки.
    /// </summary>
    public partial class MarkingRejectDocumentView : UserControl, IMarkingRejectDocumentView
    {
        public MarkingRejectDocumentView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Wired to the control's Loaded event in XAML, so the date box gets focus once the screen
        /// is shown. A SelectionLength of 0 leaves no text highlighted, so typing does not replace
        /// the date.
        /// </summary>
        private void SalesReturnDocumentView_OnLoaded(object sender, RoutedEventArgs e)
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
