namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// An entity whose changes are written to the change log, under this id.
    /// </summary>
    public interface ILogTrackerEntity
    {
        int Id { get; }
    }
}
