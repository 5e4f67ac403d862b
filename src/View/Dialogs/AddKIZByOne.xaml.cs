/*
 * Dialog that adds one KIZ by its typed or scanned number. The number box is the one the view
 * model clears after a scan.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddKIZByOne.xaml
    /// </summary>
    public partial class AddKIZByOne : Window, IAddKIZByOne
    {
        public AddKIZByOne()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        public void ClearMaskedTextbox()
        {
            tbKIZSign.Clear();
        }
    }
}
