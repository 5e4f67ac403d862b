/*
 * Window that shows the model and KIZ of the RFID tag held to the reader; RFIDBehavior reads the
 * tags and hands each reading to the view model.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для DressModelView.xaml
    /// </summary>
    public partial class DressModelView : Window, IDressModelView
    {
        public DressModelView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
