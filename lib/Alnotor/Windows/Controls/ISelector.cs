namespace Alnotor.Windows.Controls
{
    /// <summary>
    /// Элемент, в котором выбирают объект: выбранное передаётся между вкладками диалогов.
    /// </summary>
    public interface ISelector
    {
        object SelectedItem { get; set; }
    }
}
