namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Shows the model and KIZ found on an RFID tag.
    /// </summary>
    public interface IDressModelView : IDialogView
    {
    }
}
