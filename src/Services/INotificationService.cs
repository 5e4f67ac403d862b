/*
 * Keeps notifications in an ObservableCollection, so bound views see additions. The AddNotify
 * overloads add, in turn, a header, message and level, then a timeout, then a close action.
 */
using System;
using System.Collections.ObjectModel;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface INotificationService
    {
        ObservableCollection<NotifyBase> Notifies { get; }
        void AddNotify(NotifyBase notify);
        void AddNotify(string header, string message, NotifyLevel level);
        void AddNotify(string header, string message, NotifyLevel level, TimeSpan timeout);
        void AddNotify(string header, string message, NotifyLevel level, TimeSpan timeout, Action closeAction);
    }
}
