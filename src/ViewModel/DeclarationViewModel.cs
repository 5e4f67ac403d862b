/*
 * A view model that holds the editable fields of a declaration (number type, number value,
 * declaration type and date of issue) and raises change notifications for a WPF view bound to
 * them. Set copies a DB.Declaration into these fields and remembers that object, Apply writes the
 * fields back onto it, and CreateNew builds a separate new DB.Declaration from them. Validity
 * depends on the selected number type: three types defer to an error flag that is set through its
 * public setter and not computed here, and two types are always valid. Changing the number type or
 * any flag re-raises IsValid so that bound controls read it again.
 */
using System;
using System.Linq.Expressions;
using Alnotor.RFID.KIZ.DB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class DeclarationViewModel : ViewModelBase
    {
        public const string NumberTypePropertyName = "NumberType";

        #region View Model Properties

        /// <summary>
        /// Defaults to ROSS, so a fresh form is judged by ROSSHasError until another type is
        /// chosen.
        /// </summary>
        private NumberType _numberType = NumberType.ROSS;

        /// <summary>
        /// Ссылка на текущий редактируемый объект
        /// </summary>
        private Declaration _editDeclaration = null;

        public NumberType NumberType
        {
            get
            { return _numberType; }

            set
            {
                // Equal values return early, so no change notifications fire for a value that did
                // not change.
                if (_numberType == value)
                {
                    return;
                }

                _numberType = value;
                // IsValid is derived from NumberType, so it is raised along with the type's own
                // notification for bound controls to re-read it.
                RaisePropertyChanged("IsValid");
                base.RaisePropertyChanged(NumberTypePropertyName);
                this.RaisePropertyChanged(() => IsValid);
            }
        }

        #endregion

        #region SetNumberType RelayCommand

        private RelayCommand<NumberType> _setNumberTypeCommand;

        /// <summary>
        /// Gets the SetNumberType.
        /// </summary>
        public RelayCommand<NumberType> SetNumberTypeCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one instance; it
                // routes the NumberType parameter through the property setter and so raises the
                // same notifications.
                return _setNumberTypeCommand
                    ?? (_setNumberTypeCommand = new RelayCommand<NumberType>(
                    ntype =>
                    {
                        NumberType = ntype;
                    }));
            }
        }

        #endregion

        public const string NumberValuePropertyName = "NumberValue";
        private string _numberValue = "";

        public string NumberValue
        {
            get
            { return _numberValue; }

            set
            {
                if (_numberValue == value)
                {
                    return;
                }

                _numberValue = value;
                base.RaisePropertyChanged(NumberValuePropertyName);
            }
        }

        public const string TypeValuePropertyName = "TypeValue";
        private string _typeValue = "";

        public string TypeValue
        {
            get
            { return _typeValue; }

            set
            {
                if (_typeValue == value)
                {
                    return;
                }

                _typeValue = value;
                base.RaisePropertyChanged(TypeValuePropertyName);
            }
        }

        public string[] TypeValueList
        {
            // Each read calls GetDeclarationTypes again; nothing is cached here.
            get
            { return Gs1SourceData_f08_0201.GetDeclarationTypes(); }
        }


        public const string DateOfIssuePropertyName = "DateOfIssue";
        /// <summary>
        /// Nullable so the date can be cleared; it starts at the time the view model is
        /// constructed.
        /// </summary>
        private DateTime? _dateOfIssue = DateTime.Now;

        public DateTime? DateOfIssue
        {
            get
            { return _dateOfIssue; }

            set
            {
                if (_dateOfIssue == value)
                {
                    return;
                }

                _dateOfIssue = value;
                base.RaisePropertyChanged(DateOfIssuePropertyName);
            }
        }


        /// <summary>
        /// Builds from NumberValue, NumberType and DateOfIssue and passes false as the fourth
        /// argument; it neither reads nor changes the declaration stored by Set.
        /// </summary>
        internal DB.Declaration CreateNew()
        {
            return new DB.Declaration(NumberValue, NumberType, DateOfIssue, false);
        }

        /// <summary>
        /// Returns false and changes nothing if Set was never called; otherwise it copies the four
        /// fields onto the stored declaration and returns true.
        /// </summary>
        internal bool Apply()
        {
            if (_editDeclaration != null)
            {
                _editDeclaration.NumberType = NumberType;
                _editDeclaration.Name = NumberValue;
                _editDeclaration.DateOfIssue = DateOfIssue;
                _editDeclaration.DeclarationType = TypeValue;

                return true;
            }
            return false;
        }

        /// <summary>
        /// The reference is stored first so that a later Apply edits this same object. Each field
        /// goes through its setter, so notifications fire only for values that differ. A null
        /// declaration throws NullReferenceException at the first property read.
        /// </summary>
        internal void Set(DB.Declaration declaration)
        {
            _editDeclaration = declaration;

            NumberType = declaration.NumberType;
            NumberValue = declaration.Name;
            DateOfIssue = declaration.DateOfIssue;
            TypeValue = declaration.DeclarationType;
        }


        /// <summary>
        /// Example: with NumberType set to ТС, the result is !TCHasError, so setting TCHasError to
        /// true makes it false while ROSSHasError has no effect. A type outside the listed cases
        /// gives false.
        /// </summary>
        public bool IsValid
        {

            get
            {
                switch (NumberType)
                {
                    case DB.NumberType.Rectangle:
                        return true;
                    case DB.NumberType.ROSS:
                        return !ROSSHasError;
                    case DB.NumberType.ТС:
                        return !TCHasError;
                    case DB.NumberType.ТС_N:
                        return !TC_NHasError;
                    case DB.NumberType.Forbidden:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private bool _rossHasError = false;
        /// <summary>
        /// Each flag setter also raises IsValid, because IsValid reads this flag whenever the
        /// matching type is selected.
        /// </summary>
        public bool ROSSHasError
        {
            get { return _rossHasError; }
            set
            {
                if (_rossHasError == value)
                {
                    return;
                }

                _rossHasError = value;
                RaisePropertyChanged("IsValid");
                RaisePropertyChanged("ROSSHasError");
                
            }
        }

        private bool _tcHasError = false;
        public bool TCHasError
        {
            get { return _tcHasError; }
            set
            {
                if (_tcHasError == value)
                {
                    return;
                }

                _tcHasError = value;
                RaisePropertyChanged("IsValid");
                RaisePropertyChanged("TCHasError");
                
            }
        }

        private bool _tcNHasError = false;
        public bool TC_NHasError
        {
            get { return _tcNHasError; }
            set
            {
                if (_tcNHasError == value)
                {
                    return;
                }

                _tcNHasError = value;
                RaisePropertyChanged("IsValid");
                RaisePropertyChanged("TC_NHasError");
                
            }
        }
    }
}
