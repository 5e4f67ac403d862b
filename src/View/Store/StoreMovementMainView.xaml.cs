/*
 * A user control for store movements whose code-behind only loads its markup and serves as the
 * IStoreMovementMainView implementation.
 */
using System.Waf.Applications;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Store
{
    /// <summary>
    /// Логика взаимодействия для StoreMovementMainView.xaml
    /// </summary>
    public partial class StoreMovementMainView : UserControl, IStoreMovementMainView
    {
        public StoreMovementMainView()
        {
            InitializeComponent();
        }
    }
}
