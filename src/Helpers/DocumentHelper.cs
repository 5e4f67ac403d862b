/*
 * Picks the help text for a lockable document: a scanning prompt while it is unlocked, otherwise a
 * lock notice showing the lock time as day.month.year and hours:minutes.
 */
using Alnotor.RFID.KIZ.DB.Abstract;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    public static class DocumentHelper
    {
        public static string GetDocumentHelpString(ILockable lockableDock)
        {
            if (!lockableDock.IsLocked)
            {
                return "Отсканируйте сканером ШК или RFID проданный КИЗ или добавьте строку вручную";
            }
            else
            {
                return $"Документ заблокирован от изменений {lockableDock.LockDateTime:dd.MM.yy в HH:mm} в связи с отправкой в систему ГИСМ";
            }
        }

    }
}
