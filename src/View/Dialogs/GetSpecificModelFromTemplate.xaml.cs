/*
 * Dialog that builds concrete models from a template: one row per size, colour and packing, with
 * the quantity, prices and additional code to add to stock. GetSpecificModelFromTemplateViewModel
 * takes the result from its own OK and Cancel commands.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для GetSpecificModelFromTemplate.xaml
    /// </summary>
    public partial class GetSpecificModelFromTemplate : Window, IGetSpecificModelFromTemplate
    {
        public GetSpecificModelFromTemplate()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
