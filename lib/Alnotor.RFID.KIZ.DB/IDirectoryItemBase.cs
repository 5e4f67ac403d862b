namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// An entry of a directory (colour, size, brand, ...): it has a name.
    /// </summary>
    public interface IDirectoryItemBase
    {
        string Name { get; set; }
    }

    /// <summary>
    /// A directory entry that the user edits in the template editor.
    /// </summary>
    public interface IEditableDirectoryItemBase : IDirectoryItemBase
    {
    }
}
