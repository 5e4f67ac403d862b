/*
 * Severity of a notice, from information up to error.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public enum NotifyLevel
    {
        Inform,
        Warning,
        Error
    }
}
