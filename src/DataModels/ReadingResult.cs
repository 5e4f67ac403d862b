/*
 * Holds one tag reading: the RfidTag that was read, its GTIN, the matched model and KIZ, and the
 * KIZ status.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class ReadingResult
    {
        public ReadingResult()
        {
        }

        public string ImageName
        {
            get { return Model != null ? ImageHelper.GetImagePath(Model.ImageName) : ImageHelper.GetImagePath(""); }
        }
        public string GTIN { get; set; }

        public KIZEntity KIZ { get; set; }

        public DressModel Model { get; set; }

        public RfidTag RfidTag { get; set; }

        public string Epc
        {
            // Needs RfidTag and its EPC bank to be set; the id comes from TagIdSafe.
            get { return this.RfidTag.EPCUIIBANK.TagIdSafe; }
        }

        public ReadingResultKizStatus KizStatus { get; set; }
    }
}
