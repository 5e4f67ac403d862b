namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog for a new or edited named reference item.
    /// </summary>
    public interface IAddNewEntity : IDialogView
    {
    }
}
