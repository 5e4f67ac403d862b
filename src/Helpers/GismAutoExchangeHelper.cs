/*
 * Offers to turn off the automatic exchange setting. The question is asked only while the setting
 * is on, using the caller's text as a yes/no dialog. On yes, the setting is cleared and saved, and
 * a confirmation is shown.
 */
using System.Waf.Applications.Services;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Помощник в проверке бита AutoExchange
    /// </summary>
    public static class GismAutoExchangeHelper
    {
        public static void TryOffAutoExchange(string specificMessage)
        {
            if (KIZSettings.Instance.GISMAutoExchange)
            {
                var messageService = ViewModelLocator.Instance.GetInstance<IMessageService>();
                var res = messageService.ShowYesNoQuestion(specificMessage);
                if (res)
                {
                    // The question above gets its answer directly, but the setting change, save
                    // and confirmation go through the dispatcher service.
                    ViewModelLocator.Instance.GetInstance<IDispatcherService>().InvokeSilent(() =>
                    {
                        KIZSettings.Instance.GISMAutoExchange = false;
                        KIZSettings.Instance.Save();
                        messageService.ShowMessage("Автоматический обмен с системой Маркировка отключён. Снова включить его можно в настройках приложения.");
                    });
                }
            }
        }

    }
}
