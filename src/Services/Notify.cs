/*
 * A notice with a header, message text and severity level, built on the expiry and close handling
 * of NotifyBase. Each setter raises PropertyChanged only on a real change. Text is compared
 * ordinally, so only an exact difference counts as a change.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class Notify : NotifyBase
    {
        private string _header;
        public string Header
        {
            get { return _header; }
            set
            {
                if (String.Equals(_header, value, StringComparison.Ordinal)) return;
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                if (String.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        private NotifyLevel _level;

        public NotifyLevel Level
        {
            get { return _level; }
            set
            {
                if (_level == value) return;
                _level = value;
                OnPropertyChanged("Level");
            }
        }

        public Notify()
        {
        }

        /// <summary>
        /// Passes the one-shot close callback to NotifyBase, whose constructor also sets the 30
        /// second default TimeLimit.
        /// </summary>
        public Notify(Action onClosed)
            : base(onClosed)
        {
        }
    }
}
