/*
 * Code-behind for a grid-only unmarking write-off view that exposes printing through
 * IUnMarkinRejectView.
 */
namespace Alnotor.RFID.KIZ.WPF.View.KIZ
{
    using System.Windows.Controls;

    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;


    /// <summary>
    /// Interaction logic for UnMarkinRejectView.xaml, формирование документа расформирования.
    /// </summary>
    public partial class UnMarkinRejectView : UserControl, IUnMarkinRejectView
    {
        public UnMarkinRejectView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Prints the grid's current view with the same title as the other write-off screens.
        /// </summary>
        public void Print()
        {
            PrintHelper.PrintGrid(this.grid.View, "Списание");
        }
    }
}
