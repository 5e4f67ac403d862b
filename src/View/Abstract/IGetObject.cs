namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Picks one item from a searchable list.
    /// </summary>
    public interface IGetObject : IDialogView
    {
    }
}
