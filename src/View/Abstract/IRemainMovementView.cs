namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Stock movements of an item.
    /// </summary>
    public interface IRemainMovementView : IDialogView
    {
    }
}
