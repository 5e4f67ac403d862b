/*
 * Dialog for the name of a new or edited reference item (brand, label name, colour, size ...).
 * AddNewEntityViewModel reads the result of ShowDialog, so the Close command with a boolean
 * parameter becomes the window's DialogResult, as in the other reference dialogs.
 */
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddNewEntity.xaml
    /// </summary>
    public partial class AddNewEntity : Window, IAddNewEntity
    {
        public AddNewEntity()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only true or false closes the window; the value becomes the dialog result.
            if (e.Parameter is bool)
            {
                DialogResult = (bool)e.Parameter;
            }
        }
    }
}
