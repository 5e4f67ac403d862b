/*
 * View model for the dialog that asks whether to enter administrative mode. ShowDialog opens the
 * view, and each of three commands records a tri-state Result and closes the view, after which
 * ShowDialog returns that Result. Two further commands print the agreement FlowDocument or save it
 * under a name built from the GLN in the KIZ settings. Button captions, header text and the
 * user-button visibility are virtual so subclasses can change them. All commands are created once
 * in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class AdminVerificationViewModel : DialogViewModel<IAdminModeVerification>
    {
        public AdminVerificationViewModel(IAdminModeVerification view)
            :base(view)
        {
            // The view is kept so that ShowDialog can open it and the command handlers can close
            // it.
            _view = view;
            _password = string.Empty;
            // Result starts as null, the same value WithoutChanges gives, so a dialog closed
            // before any command ran returns null. Since _result is already null, this raises no
            // event.
            Result = null;

            // The three closing choices take no parameter, and a RelayCommand built without a
            // predicate can always execute.
            ApplyAdminCommand = new RelayCommand(ApplyAdmin);
            ApplyUserCommand = new RelayCommand(ApplyUser);
            WithoutChangesCommand = new RelayCommand(WithoutChanges);
            // Precondition: the view passes the agreement FlowDocument as the command parameter,
            // because the handlers use it directly.
            PrintAgreementDocumentCommand = new RelayCommand<FlowDocument>(PrintAgreementDocument);
            SavePdfAgreementDocumentCommand = new RelayCommand<FlowDocument>(SavePdfAgreementDocument);
        }

        #region Fields

        private ICommand _applyAdminCommand;
        private ICommand _applyUserCommand;
        private ICommand _withoutChangesCommand;
        private ICommand _printAgreementDocumentCommand;
        private ICommand _savePdfAgreementDocumentCommand;

        private bool? _result;
        private IAdminModeVerification _view;

        private string _password;
        #endregion

        #region Properties
        public ICommand ApplyAdminCommand
        {
            get { return _applyAdminCommand; }
            // The setter is private and used only by the constructor. The equality check skips the
            // notification when the same instance is assigned.
            private set
            {
                if (_applyAdminCommand == value)
                    return;

                _applyAdminCommand = value;
                RaisePropertyChanged("ApplyAdminCommand");
            }
        }

        public ICommand ApplyUserCommand
        {
            get { return _applyUserCommand; }
            private set
            {
                if (_applyUserCommand == value)
                    return;

                _applyUserCommand = value;
                RaisePropertyChanged("ApplyUserCommand");
            }
        }

        public ICommand WithoutChangesCommand
        {
            get { return _withoutChangesCommand; }
            private set
            {
                if (_withoutChangesCommand == value)
                    return;

                _withoutChangesCommand = value;
                RaisePropertyChanged("WithoutChangesCommand");
            }
        }

        public ICommand PrintAgreementDocumentCommand
        {
            get { return _printAgreementDocumentCommand; }
            private set
            {
                if (_printAgreementDocumentCommand == value)
                    return;

                _printAgreementDocumentCommand = value;
                RaisePropertyChanged("PrintAgreementDocumentCommand");
            }
        }

        public ICommand SavePdfAgreementDocumentCommand
        {
            get { return _savePdfAgreementDocumentCommand; }
            private set
            {
                if (_savePdfAgreementDocumentCommand == value)
                    return;

                _savePdfAgreementDocumentCommand = value;
                RaisePropertyChanged("SavePdfAgreementDocumentCommand");
            }
        }

        public virtual string ApplyAdminText
        {
            get { return "Подтвердить паролем"; }
        }

        public virtual string ApplyUserText
        {
            get { return "Режим Пользователя"; }
        }

        public virtual string WithoutChangesText
        {
            get { return "Отмена"; }
        }

        /// <summary>
        /// Hidden keeps the user-mode button's layout space but does not show it. The current-admin
        /// variant overrides this to Visible.
        /// </summary>
        public virtual Visibility ApplyUserVisibility
        {
            get { return Visibility.Hidden; }
        }

        public string Gln
        {
            // The value is read from the KIZ settings singleton on every get. The setter compares
            // against that value and only raises a change notification.
            get { return ConfigBase<KIZSettings>.Instance.GLN; }
            set
            {
                if (string.Equals(Gln, value, StringComparison.Ordinal))
                    return;
                RaisePropertyChanged("Gln");
            }
        }

        public virtual string HeaderText
        {
            get { return @"
    В административном режиме возможны исправления, которые могут привести к ошибкам или разрушению структуры Вашей базы данных.
    
    Поэтому переход в административный режим теперь возможен только по паролю, который высылается после подписания Вами дополнения к лицензионному соглашению."; }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and is stored.
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;

                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool? Result
        {
            get{return _result;}
            // The setter is private, so only the constructor and the three command handlers decide
            // the outcome. Equals treats two nulls as equal, so assigning null again raises
            // nothing.
            private set
            {
                if (Equals(_result, value))
                    return;
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        #endregion Properties

        /// <summary>
        /// Result is read only after _view.ShowDialog returns, so it holds the value set by
        /// whichever command ran last. If the view is closed some other way, Result keeps its
        /// earlier value.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            _view.ShowDialog(owner);
            return Result;
        }

        #region Methods

        /// <summary>
        /// Result is set before Close so that it is already in place when ShowDialog reads it: true
        /// means the admin choice.
        /// </summary>
        private void ApplyAdmin()
        {
            Result = true;
            _view.Close();
        }
        /// <summary>
        /// false means user mode, the choice offered by the button that ApplyUserVisibility shows
        /// or hides.
        /// </summary>
        private void ApplyUser()
        {
            Result = false;
            _view.Close();
        }
        /// <summary>
        /// null means the dialog was left without a choice, matching the initial Result.
        /// </summary>
        private void WithoutChanges()
        {
            Result = null;
            _view.Close();
        }
        private void PrintAgreementDocument(FlowDocument document)
        {
            // The agreement title is the only argument passed to the Print helper.
            document.Print("Дополнительное соглашение");
        }
        private void SavePdfAgreementDocument(FlowDocument document)
        {
            // The name is the agreement title, then "GLN", then the configured GLN. For example, a
            // GLN of 123 gives "Дополнительное соглашение GLN 123".
            document.SaveXps("Дополнительное соглашение GLN " + Gln);
        }

        #endregion Methods
    }
}
