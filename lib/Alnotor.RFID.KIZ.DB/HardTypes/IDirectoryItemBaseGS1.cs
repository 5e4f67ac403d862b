namespace Alnotor.RFID.KIZ.DB.HardTypes
{
    /// <summary>
    /// A directory entry that also has a value in the GS1 catalogue.
    /// </summary>
    public interface IDirectoryItemBaseGS1 : IDirectoryItemBase
    {
        string GS1Value { get; set; }
    }
}
