/*
 * Holds the GTIN, TID, full EPC and binary SGTIN recorded for one written tag.
 */
namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class WritingResult
    {
        public string GTIN { get; set; }

        public string TID { get; set; }

        public string EPCFull { get; set; }

        public string SGTINBinnary { get; set; }
    }
}
