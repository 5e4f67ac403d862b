namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the KIZ synchronisation sessions.
    /// </summary>
    public interface IGismKizSyncSessionView : IDialogView
    {
    }
}
