/*
 * Base for modal dialogs that show a title, a message and two button captions, and return a
 * nullable bool chosen by the subclass. ShowDialog resets the state, fills the bound texts, shows
 * the view and then returns _valid. The OK and Cancel commands store GetOkResult or
 * GetCancelResult in _valid and close the view. If the view closes without either command,
 * ShowDialog returns the reset value, false.
 */
using System;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public abstract class DialogBox<TView, TResult> : DialogViewModel<TView>
        where TView : IDialogView
    {
        private string _title;
        private string _okText;
        private string _cancelText;
        private string _message;

        private TResult _resultRequest;
        private ICommand _okCommand;
        private ICommand _cancelCommand;
        /// <summary>
        /// Outcome shared between ShowDialog and the command handlers; protected, so subclasses can
        /// read or set it.
        /// </summary>
        protected System.Nullable<bool> _valid;
        /// <summary>
        /// Same view instance as the one passed to the base constructor, kept here for ShowDialog
        /// and Close.
        /// </summary>
        private TView _view;

        protected abstract System.Nullable<bool> GetOkResult();
        protected abstract System.Nullable<bool> GetCancelResult();

        public DialogBox(TView view) : base(view)
        {
            _view = view;
            OkCommand = new RelayCommand(OkResult);
            CancelCommand = new RelayCommand(CancelResult);
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                if (String.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string OkText
        {
            get { return _okText; }
            private set
            {
                if (String.Equals(_okText, value, StringComparison.Ordinal))
                    return;
                _okText = value;
                RaisePropertyChanged("OkText");
            }
        }

        public string CancelText
        {
            get { return _cancelText; }
            private set
            {
                if (String.Equals(_cancelText, value, StringComparison.Ordinal))
                    return;
                _cancelText = value;
                RaisePropertyChanged("CancelText");
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                if (String.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// Reset to the type's default at the start of every ShowDialog. It is compared with
        /// Object.Equals so that a null current value does not throw.
        /// </summary>
        public TResult ResultRequest
        {
            get { return _resultRequest; }
            set
            {
                if (Object.Equals(_resultRequest, value))
                    return;
                _resultRequest = value;
                RaisePropertyChanged("ResultRequest");
            }
        }

        public ICommand OkCommand
        {
            get { return _okCommand; }
            private set
            {
                if (_okCommand == value)
                    return;
                _okCommand = value;
                RaisePropertyChanged("OkCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                if (_cancelCommand == value)
                    return;
                _cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        /// <summary>
        /// Example: ShowDialog(owner, "T", "M") uses the default captions. Pressing OK stores
        /// GetOkResult(), say true, closes the view, and the call returns true.
        /// </summary>
        public bool? ShowDialog(object owner, string title, string message, string okText = "Принять", string cancelText = "Отменить")
        {
            ResultRequest = default(TResult);
            // Reset before showing, so an answer from a previous call cannot leak into this one.
            _valid = false;
            Message = message;
            OkText = okText;
            CancelText = cancelText;
            Title = title;
            // _valid is read only after this call returns, so whatever value the commands store
            // meanwhile becomes the result.
            _view.ShowDialog(owner);
            return _valid;
        }

        public void OkResult()
        {
            _valid = GetOkResult();
            _view.Close();
        }

        public void CancelResult()
        {
            _valid = GetCancelResult();
            _view.Close();
        }
    }
}
