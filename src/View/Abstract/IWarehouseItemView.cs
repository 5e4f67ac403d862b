namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Card of a stock item.
    /// </summary>
    public interface IWarehouseItemView : IDialogView
    {
    }
}
