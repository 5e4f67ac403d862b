namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Picks KIZ from the list.
    /// </summary>
    public interface IKizSelectView : IDialogView
    {
    }
}
