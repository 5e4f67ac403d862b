namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Asks for a quantity.
    /// </summary>
    public interface IRequestQuantityView : IDialogView
    {
    }
}
