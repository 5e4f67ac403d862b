namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Picks, adds, edits or deletes a size.
    /// </summary>
    public interface IGetSize : IDialogView
    {
    }
}
