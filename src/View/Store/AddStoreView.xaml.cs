/*
 * A dialog window for adding a store. ShowDialog passes itself and the given owner to DialogHelper
 * and returns that helper's nullable result unchanged.
 */
using System.Waf.Applications;
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;

namespace Alnotor.RFID.KIZ.WPF.View.Store
{
    /// <summary>
    /// Логика взаимодействия для AddStoreView.xaml
    /// </summary>
    public partial class AddStoreView : Window, IStoreAddView
    {
        public AddStoreView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this,owner);
        }
    }
}
