/*
 * Wraps one entity of type T for binding and attaches up to four optional commands (edit, delete,
 * select, copy) that a view can bind to. The Action-based constructor turns each supplied delegate
 * into a RelayCommand<T> and forwards to the ICommand constructor, so both paths end with the same
 * stored commands. An omitted delegate stays a null command. Item is fixed after construction
 * while the commands can be replaced later, and every setter raises PropertyChanged only when the
 * value actually changes.
 */
using System;
using System.Waf.Applications;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class DataModelBase<T>: DataModel, IDataModelCommand
    {
        /// <summary>
        /// A null action produces a null command rather than an empty RelayCommand, so a bound
        /// control has no command at all for that operation.
        /// </summary>
        public DataModelBase(T item, Action<T> editCommand = null, Action<T> deleteCommand = null, Action<T> selectCommand = null, Action<T> copyCommand = null)
            : this(item, editCommand != null ? new RelayCommand<T>(editCommand) : null, deleteCommand != null ? new RelayCommand<T>(deleteCommand) : null, selectCommand != null ? new RelayCommand<T>(selectCommand) : null, copyCommand != null ? new RelayCommand<T>(copyCommand) : null)
        {
            
        }

        public DataModelBase(T item, ICommand editCommand = null, ICommand deleteCommand = null, ICommand selectCommand = null, ICommand copyCommand = null)
        {
            Item = item;
            EditCommand = editCommand;
            DeleteCommand = deleteCommand;
            SelectCommand = selectCommand;
            CopyCommand = copyCommand;
        }

        /// <summary>
        /// Leaves all four commands null.
        /// </summary>
        public DataModelBase(T item)
        {
            Item = item;
        }

        private T item;
        public T Item
        {
            get { return item; }
            private set
            {
                // Uses object.Equals, so a T with its own equality counts as unchanged when a
                // different but equal instance is passed.
                if (Equals(item, value)) return;
                item = value;
                RaisePropertyChanged("Item");
            }
        }

        private ICommand _editCommand;
        public ICommand EditCommand
        {
            get { return _editCommand; }
            set
            {
                // Commands are compared by reference, so assigning the same instance raises
                // nothing.
                if (_editCommand == value) return;
                _editCommand = value;
                RaisePropertyChanged("EditCommand");
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (_deleteCommand == value) return;
                _deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        private ICommand _selectCommand;
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value) return;
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        private ICommand _copyCommand;
        public ICommand CopyCommand
        {
            get { return _copyCommand; }
            set
            {
                if (_copyCommand == value) return;
                _copyCommand = value;
                RaisePropertyChanged("CopyCommand");
            }
        }
    }

}
