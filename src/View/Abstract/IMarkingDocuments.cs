namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the marking sessions.
    /// </summary>
    public interface IMarkingDocuments : IDialogView
    {
    }
}
