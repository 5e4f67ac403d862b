/*
 * Lets a data model expose edit, delete, select and copy actions as settable WPF ICommand
 * properties.
 */
namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    using System.Windows.Input;

    public interface IDataModelCommand
    {
        ICommand EditCommand { get; set; }

        ICommand DeleteCommand { get; set; }

        ICommand SelectCommand { get; set; }

        ICommand CopyCommand { get; set; }
    }
}
