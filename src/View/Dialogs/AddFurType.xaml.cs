/*
 * Dialog for a new or edited fur type with its TNVED code. AddFurTypeViewModel takes the result
 * from its own OK and Cancel commands.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddFurType.xaml
    /// </summary>
    public partial class AddFurType : Window, IAddFurType
    {
        public AddFurType()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
