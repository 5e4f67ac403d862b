/*
 * Code-behind for the left-menu favorites view; its constructor only loads the XAML-defined layout
 * through InitializeComponent and adds no logic of its own.
 */
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using DevExpress.Xpf.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    public partial class LeftMenuFavoriteView
    {
        public LeftMenuFavoriteView()
        {
            InitializeComponent();
        }
    }
}
