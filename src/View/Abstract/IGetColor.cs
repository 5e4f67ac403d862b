namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Picks, adds, edits or deletes a colour.
    /// </summary>
    public interface IGetColor : IDialogView
    {
    }
}
