/*
 * Stand-in for WAF's System.Waf.Presentation.Services.MessageService: IMessageService on WPF's
 * MessageBox. The owner may be a window, an element inside one (a view), or anything else (a view
 * model, a string, null), in which case the box has no owner. The caption is the program's product
 * name.
 */
using System.Reflection;
using System.Waf.Applications.Services;
using System.Windows;

namespace System.Waf.Presentation.Services
{
    /// <summary>
    /// Shows messages and questions in a MessageBox.
    /// </summary>
    public class MessageService : IMessageService
    {
        public void ShowMessage(object owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowWarning(object owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowError(object owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool ShowYesNoQuestion(object owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool ShowOKCancelQuestion(object owner, string message)
        {
            return Show(owner, message, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        private static MessageBoxResult Show(object owner, string message, MessageBoxButton button, MessageBoxImage image)
        {
            Window ownerWindow = owner as Window ?? (owner is DependencyObject element ? Window.GetWindow(element) : null);
            if (ownerWindow == null)
            {
                return MessageBox.Show(message, Caption, button, image);
            }

            return MessageBox.Show(ownerWindow, message, Caption, button, image);
        }

        private static string Caption
        {
            get
            {
                Assembly program = Assembly.GetEntryAssembly();
                return program?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? program?.GetName().Name ?? "";
            }
        }
    }
}
