namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog for a new or edited manufacturer.
    /// </summary>
    public interface IManufacturerEditView : IDialogView
    {
    }
}
