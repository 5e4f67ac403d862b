/*
 * Reads the sender number for marking from settings. When it is empty or whitespace, the method
 * logs the reason, raises a warning notification and returns false so callers skip creating the
 * outgoing document.
 */
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    public static class GlnHelper
    {
        public static bool TryGetGlnForMarking(out string gln)
        {
            // gln is assigned the setting even when the check fails, so callers get the blank
            // value back.
            gln = KIZSettings.Instance.GLNForMarking;

            if (string.IsNullOrEmpty(gln) || string.IsNullOrWhiteSpace(gln))
            {
                var error = "Он используется в документах для идентификации отправителя. Документ для отправки не будет создан.";
                Log.Write(error);
                ViewModelLocator.Instance.GetInstance<INotificationService>().AddNotify("В настройках отсутствует номер в системе Маркировка.", error, NotifyLevel.Warning);
                return false;
            }
            return true;
        }
    }
}
