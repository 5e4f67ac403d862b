/*
 * A user control for the sales area whose code-behind only loads its markup and serves as the
 * ILeftMenuFavoriteView implementation.
 */
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для LeftMenuFavoriteFavoriteView.xaml
    /// </summary>
    public partial class LeftMenuFavoriteFavoriteView : UserControl, ILeftMenuFavoriteView
    {
        public LeftMenuFavoriteFavoriteView()
        {
            InitializeComponent();
        }
    }
}
