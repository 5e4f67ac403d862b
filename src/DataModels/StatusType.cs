/*
 * Four message severities, Info through Success, numbered zero to three by default.
 */
namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public enum StatusType
    {
        Info,
        Warning,
        Error,
        Success
    }
}
