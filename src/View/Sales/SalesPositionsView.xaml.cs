/*
 * A dialog window with the positions of one sale (from the GISM documents window). Close,
 * DialogResult and Closed come from Window; ShowDialog takes the owner window when there is one.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для SalesPositionsView.xaml
    /// </summary>
    public partial class SalesPositionsView : Window, ISalesPositionsView
    {
        public SalesPositionsView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
