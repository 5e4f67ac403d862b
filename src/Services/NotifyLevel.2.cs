/*
 * Severity levels for notifications, ordered OK, Info, Warning, Error, with underlying values 0 to
 * 3.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
	public enum NotifyLevel
	{
		OK,
		Info,
		Warning,
		Error
	}
}
