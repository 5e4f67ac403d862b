namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog of the database fixes.
    /// </summary>
    public interface IFixerView : IDialogView
    {
    }
}
