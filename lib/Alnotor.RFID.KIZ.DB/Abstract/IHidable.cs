namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// An item that is hidden instead of deleted; hidden items are left out of the filtered lists.
    /// </summary>
    public interface IHidable
    {
        bool IsHide { get; set; }
    }
}
