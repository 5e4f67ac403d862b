namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Positions of a sale document.
    /// </summary>
    public interface ISalesPositionsView : IDialogView
    {
    }
}
