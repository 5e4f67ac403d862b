/*
 * Keeps a UI-bound list of timed pop-up notices. The AddNotify overloads build a Notify with a
 * deadline and hand it to the dispatcher, so the collection only changes on the UI thread. A
 * thread-pool timer fires at once and then every ten seconds; through the dispatcher it collects
 * the notices whose TimeLimit has passed and removes them, without waiting for the UI thread.
 * Each added notice also gets a close action that removes it from the same collection, so closing
 * by hand and expiring both end in Notifies.Remove.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.ViewModel;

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

    public class NotificationService : INotificationService, INotifyPropertyChanged
    {
        /// <summary>
        /// Timer period in milliseconds, so an expired notice can stay visible up to ten seconds
        /// past its TimeLimit.
        /// </summary>
        private const int UpdatePeriod = 10000;

        private readonly System.Threading.Timer _timer;
        private readonly IDispatcherService _dispatcherService;

        public NotificationService(IDispatcherService dispatcherService)
        {
            _dispatcherService = dispatcherService;
            Notifies = new ObservableCollection<NotifyBase>();
            // A due time of 0 runs the first sweep immediately, and the timer is held in a field
            // so it stays referenced for the life of the service.
            _timer = new System.Threading.Timer(Update, null, 0, UpdatePeriod);
        }

        private void Update(object state)
        {
            // The expired items are looked up on the UI thread, where the collection changes; the
            // sweep is queued there, so the timer thread does not wait for it. ToList takes a
            // snapshot of them, so the removal loop never enumerates the collection it changes. A
            // notice added at time t with the default timeout is removed by the first sweep after t
            // plus 30 seconds.
            _dispatcherService.BeginInvoke(
                    () =>
                        {
                            var forDelete = Notifies.Where(x => x.TimeLimit < DateTime.Now).ToList();
                            foreach (var item in forDelete)
                                Notifies.Remove(item);
                        });
        }

        private ObservableCollection<NotifyBase> _notifies;

        public ObservableCollection<NotifyBase> Notifies
        {
            get { return _notifies; }
            private set
            {
                if (_notifies == value) return;
                _notifies = value;
                OnPropertyChanged("Notifies");
            }
        }

        public void AddNotify(NotifyBase notify)
        {
            try
            {
                _dispatcherService.InvokeSilent(() =>
                    {
                        // The Contains check makes closing a notice that the sweep has already
                        // removed do nothing.
                        notify.SetCloseAction((n) =>
                            {
                                if (Notifies.Contains(n))
                                    Notifies.Remove(n);
                            });
                        Notifies.Add(notify);
                    });
            }
            catch (Exception e)
            {
                // Dispatch failures are logged rather than thrown, so a notice that cannot be
                // shown does not break the caller.
                KIZApp.Instance.Log.Write("AddNotify", e);
            }
        }

        public void AddNotify(string header, string message, NotifyLevel level)
        {
            // The default lifetime is half a minute, which is 30 seconds.
            AddNotify(header, message, level, TimeSpan.FromMinutes(0.5));
        }

        public void AddNotify(string header, string message, NotifyLevel level, TimeSpan timeout)
        {
            AddNotify(header, message, level, timeout, null);
        }

        public void AddNotify(string header, string message, NotifyLevel level, TimeSpan timeout, Action closeAction)
        {
            var noti = new Notify(closeAction) {Header = header, Message = message, Level = level};
            // Replaces the 30 second default set by the NotifyBase constructor with the current
            // time plus the given timeout.
            noti.TimeLimit = DateTime.Now + timeout;
            AddNotify(noti);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
