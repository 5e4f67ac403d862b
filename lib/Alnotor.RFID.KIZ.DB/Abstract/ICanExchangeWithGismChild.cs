namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// A sent document that belongs to a parent document.
    /// </summary>
    public interface ICanExchangeWithGismChild
    {
        IParentDocument Parent { get; }
    }
}
