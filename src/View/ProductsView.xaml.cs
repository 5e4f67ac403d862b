/*
 * Product list control whose add button opens the model template window and reloads the grid
 * afterwards.
 */
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для ProductsView.xaml
    /// </summary>
    public partial class ProductsView : UserControl
    {
        public ProductsView()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the window closes, so the refresh below sees a newly saved
            // template.
            ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(Window.GetWindow(this), null);
            grid.RefreshData();
        }
    }
}
