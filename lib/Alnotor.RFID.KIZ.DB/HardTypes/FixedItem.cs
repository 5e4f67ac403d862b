using System.ComponentModel.DataAnnotations.Schema;

namespace Alnotor.RFID.KIZ.DB.HardTypes
{
    /// <summary>
    /// A copy of a directory entry's name kept in a model, so that later edits of the directory
    /// do not change the model. Stored in the model's own table.
    /// </summary>
    [ComplexType]
    public class FixedItem : IDirectoryItemBase
    {
        public FixedItem()
        {
        }

        public FixedItem(IDirectoryItemBase source)
        {
            Name = source?.Name;
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
