using System.ComponentModel.DataAnnotations.Schema;

namespace Alnotor.RFID.KIZ.DB.HardTypes
{
    /// <summary>
    /// A copy of a directory entry with its GS1 value (country, sleeve type, collar type).
    /// </summary>
    [ComplexType]
    public class FixedItemGS1 : FixedItem, IDirectoryItemBaseGS1
    {
        public FixedItemGS1()
        {
        }

        public FixedItemGS1(IDirectoryItemBaseGS1 source)
            : base(source)
        {
            GS1Value = source?.GS1Value;
        }

        public string GS1Value { get; set; }
    }
}
