/*
 * Stand-in for WAF's System.Waf.Applications.Services.MessageServiceExtensions: the forms of the
 * IMessageService calls without an owner, which pass null as the owner.
 */
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// IMessageService calls without an owner.
    /// </summary>
    public static class MessageServiceExtensions
    {
        public static void ShowMessage(this IMessageService service, string message)
        {
            service.ShowMessage(null, message);
        }

        public static void ShowWarning(this IMessageService service, string message)
        {
            service.ShowWarning(null, message);
        }

        public static void ShowError(this IMessageService service, string message)
        {
            service.ShowError(null, message);
        }

        public static bool ShowYesNoQuestion(this IMessageService service, string message)
        {
            return service.ShowYesNoQuestion(null, message);
        }

        public static bool ShowOKCancelQuestion(this IMessageService service, string message)
        {
            return service.ShowOKCancelQuestion(null, message);
        }
    }
}
