/*
 * Code-behind for the transfer document screen: it opens a row button's context menu on a left
 * click and prints the grid through PrintHelper under the title "Документ отгрузки".
 */
namespace Alnotor.RFID.KIZ.WPF.View.Moves
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;

    public partial class MovesDocumentView : UserControl, IMovesDocumentView
    {
        public MovesDocumentView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// WPF opens a ContextMenu only on right click, so this handler enables the button's menu,
        /// anchors it below the clicked button and opens it. A sender that is not a Button does
        /// nothing.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.ContextMenu.IsEnabled = true;
                btn.ContextMenu.PlacementTarget = sender as Button;
                btn.ContextMenu.Placement = PlacementMode.Bottom;
                btn.ContextMenu.IsOpen = true;
            }
        }

        public void Print()
        {
            PrintHelper.PrintGrid(this.grid.View, "Документ отгрузки");
        }
    }
}
