namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Offers to save the models for a manual upload to GS1.
    /// </summary>
    public interface IProcessGtinOnlineBreak : IDialogView
    {
    }
}
