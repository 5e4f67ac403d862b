/*
 * Pairs a list with the item chosen from it; ToString shows the chosen item, or an empty string
 * when none is set, so it can serve directly as a display header.
 */
using System.Windows.Controls;
using Alnotor.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.Controls
{
    public class SelectionSource
    {
        public SelectionSource() { }

        public SelectionSource(object itemsSource, object selectedItem)
        {
            ItemsSource = itemsSource;
            SelectedItem = selectedItem;
        }

        public object ItemsSource { get; set; }
        public object SelectedItem { get; set; }

        public override string ToString()
        {
            if (SelectedItem == null) return "";
            return SelectedItem.ToString();
        }
    }
}
