/*
 * An item dialog window. Showing it is handed to DialogHelper together with the owner, and the
 * helper's nullable result is returned as the dialog outcome.
 */
using System.Waf.Applications;
using System.Windows;


using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Interaction logic for WarehouseItemView.xaml
    /// </summary>
    public partial class WarehouseItemView : Window, IWarehouseItemView
    {
        public WarehouseItemView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
