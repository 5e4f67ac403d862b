/*
 * A plain window whose constructor only loads the layout declared in its markup.
 */
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Interaction logic for TableEditor.xaml
    /// </summary>
    public partial class TableEditor : Window
    {
        public TableEditor() { InitializeComponent(); }
    }
}
