/*
 * Dialog view model with Apply and Cancel commands that records the outcome in a nullable Result.
 * Result is null until a command runs, true after an allowed apply and false after cancel.
 * Subclasses decide whether applying is allowed through CanApply. They hook in through OnApplying
 * and OnCanceling, and each hook runs before Result changes, so anything observing Result sees the
 * subclass's work already done.
 */
using System;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class ApplyViewModel<TDialogView> : DialogViewModel<TDialogView> where TDialogView : IDialogView
    {
        private System.Windows.Input.ICommand _applyCommand;
        private System.Windows.Input.ICommand _cancelCommand;
        private string _title;
        /// <summary>
        /// Starts false, so Apply does nothing until a subclass sets it to true.
        /// </summary>
        private bool _canApply;
        /// <summary>
        /// Null means the dialog has not been answered yet.
        /// </summary>
        private bool? _result;

        public ApplyViewModel(TDialogView view)
            : base(view)
        {
            ApplyCommand = new RelayCommand(Apply);
            CancelCommand = new RelayCommand(Cancel);
        }

        public System.Windows.Input.ICommand ApplyCommand
        {
            get { return _applyCommand; }
            private set
            {
                if (_applyCommand == value)
                    return;
                _applyCommand = value;
                RaisePropertyChanged("ApplyCommand");
            }
        }

        public System.Windows.Input.ICommand CancelCommand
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

        public string Title
        {
            get { return _title; }
            set
            {
                if (String.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public bool CanApply
        {
            get { return _canApply; }
            protected set
            {
                if (_canApply == value)
                    return;
                _canApply = value;
                RaisePropertyChanged("CanApply");
            }
        }

        public bool? Result
        {
            get { return _result; }
            private set
            {
                if (_result == value)
                    return;
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        /// <summary>
        /// When CanApply is false the command returns without calling the hook or touching Result.
        /// </summary>
        private void Apply()
        {
            if (!CanApply)
                return;
            OnApplying();
            // The setter only notifies on change, so a second apply while Result is already true
            // raises no new Result notification.
            Result = true;
        }

        private void Cancel()
        {
            OnCanceling();
            Result = false;
        }

        protected virtual void OnApplying()
        {
        }

        protected virtual void OnCanceling()
        {
        }
    }
}
