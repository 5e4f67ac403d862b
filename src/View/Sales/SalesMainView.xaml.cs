/*
 * The sales workspace. The left menu and the view of the active item come from SalesMainViewModel;
 * when the workspace is closed (unloaded) its CloseCommand saves the recent and favourite
 * documents.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для SalesMainView.xaml
    /// </summary>
    public partial class SalesMainView : UserControl, ISalesView
    {
        public SalesMainView()
        {
            InitializeComponent();
        }
    }
}
