namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Builds concrete models (size, colour, quantity, price) from a template.
    /// </summary>
    public interface IGetSpecificModelFromTemplate : IDialogView
    {
    }
}
