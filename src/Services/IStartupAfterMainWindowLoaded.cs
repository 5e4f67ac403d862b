/*
 * Declares one parameterless Run step with no result.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IStartupAfterMainWindowLoaded
    {
        void Run();
    }
}
