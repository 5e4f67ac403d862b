namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// A document that is not sent itself but owns the documents that are sent for it (a sales
    /// return, an incoming move).
    /// </summary>
    public interface IParentDocument
    {
    }
}
