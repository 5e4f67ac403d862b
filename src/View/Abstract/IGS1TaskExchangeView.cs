namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the exchange tasks with GS1.
    /// </summary>
    public interface IGS1TaskExchangeView : IDialogView
    {
    }
}
