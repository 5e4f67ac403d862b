namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Items of one KIZ synchronisation session.
    /// </summary>
    public interface IGismKizSyncItemView : IDialogView
    {
    }
}
