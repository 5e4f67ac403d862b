/*
 * Base for a dismissable notice, carrying an expiry time and a CloseCommand for the view to bind.
 * Closing runs two callbacks in order. First comes the remover that the owning list sets through
 * SetCloseAction, then an optional one-shot action passed to the constructor.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class NotifyBase : INotifyPropertyChanged
    {
        public NotifyBase()
        {
            CloseCommand = new RelayCommand(Close);
            // Every notice starts with a 30 second lifetime, and its owner may replace TimeLimit.
            TimeLimit = DateTime.Now.AddMinutes(0.5);
        }

        public NotifyBase(Action onClosed)
            : this()
        {
            _onClosedAction = onClosed;
        }

        private Action<NotifyBase> _closeAction;
        private Action _onClosedAction;

        private void Close()
        {
            // The remover is optional, so a notice that was never added to a list runs only the
            // caller's action when closed.
            if (_closeAction != null)
                _closeAction.Invoke(this);
            if (_onClosedAction != null)
            {
                _onClosedAction.Invoke();
                // Cleared after use, so the caller's action runs at most once while the remover
                // still runs on every close.
                _onClosedAction = null;
            }
        }

        public void SetCloseAction(Action<NotifyBase> closeAction)
        {
            _closeAction = closeAction;
        }

        private DateTime _timeLimit;

        public DateTime TimeLimit
        {
            get { return _timeLimit; }
            set
            {
                if (_timeLimit.Equals(value)) return;
                _timeLimit = value;
                OnPropertyChanged("TimeLimit");
            }
        }

        private ICommand _closeCommand;

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value) return;
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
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
