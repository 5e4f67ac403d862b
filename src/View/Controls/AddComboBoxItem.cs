using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    /// <summary> Item для предоставления выбора добавить свой вариант для комбобокса </summary>
    public class AddComboBoxItem : ComboBoxItem
    {
    }
}
