namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog for a new or edited fur type.
    /// </summary>
    public interface IAddFurType : IDialogView
    {
    }
}
