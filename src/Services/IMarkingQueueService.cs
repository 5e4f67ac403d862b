/*
 * Declares queue processing in two forms, and only the Sync form takes a showWaiting flag.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IMarkingQueueService
    {
        void ProcessQueue();

        void ProcessQueueSync(bool showWaiting);
    }
}
