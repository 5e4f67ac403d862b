/*
 * Declares RFID reader access. Reading delivers RfidTag values through a callback, and writing
 * takes a tag id, TID bank, base PC field and an Epc. Silent flags default to false.
 */
using Alnotor.RFID.GS1;
using Alnotor.RFID.KIZ.WPF.DataModels;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IRfidService
    {
        bool StartRead(System.Action<RfidTag> callback, bool silent = false);
        void StopRead(bool silent = false);
        bool Write(string tagId, RfidTag.TID_BANK tid, RfidTag.EPCUII_BANK.PC_FIELD basePC, Epc epc);
        RfidReader GetReader(bool silent);

        ReaderDataModel FindReader();
        void CloseReader();
    }
}
