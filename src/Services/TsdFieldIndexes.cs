/*
 * Names the document-line fields that the import reads through GetField. The setters are
 * protected, so a subclass can change the names.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class TsdFieldIndexes
    {
        public TsdFieldIndexes()
        {
            Kiz = "КИЗ";
            Barcode = "ШК";
            Ch = "CH";
            Tid = "TID";
            TagId = "TagId";
        }

        public string Kiz { get; protected set; }
        public string Barcode { get; protected set; }
        public string Ch { get; protected set; }
        public string Tid { get; protected set; }
        public string TagId { get; protected set; }
    }
}
