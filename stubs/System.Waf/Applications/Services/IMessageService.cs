/*
 * Stand-in for WAF's System.Waf.Applications.Services.IMessageService: the messages and questions
 * the program shows, each with an owner (a window, a view, or anything else for none). The forms
 * without an owner are the extension methods in MessageServiceExtensions. Bound to
 * System.Waf.Presentation.Services.MessageService, which shows WPF's MessageBox; tests give their
 * own implementation.
 */
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// Shows messages and asks questions.
    /// </summary>
    public interface IMessageService
    {
        void ShowMessage(object owner, string message);

        void ShowWarning(object owner, string message);

        void ShowError(object owner, string message);

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        bool ShowYesNoQuestion(object owner, string message);

        /// <summary>
        /// True when the user answers OK.
        /// </summary>
        bool ShowOKCancelQuestion(object owner, string message);
    }
}
