/*
 * Wraps one GS1 exchange task from the database for display as a row. Its read-only properties
 * turn the task's file name, creation time, status and type into strings, giving null or empty
 * text when no task was given. The cancel command writes the flag onto the task and saves through
 * the database service resolved from ViewModelLocator.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class Gs1TaskViewModel : INotifyPropertyChanged
    {
        private GS1ExchangeTask _task;
        private IDatabase _database;
        public Gs1TaskViewModel(GS1ExchangeTask task)
        {
            CancelTaskExchangeCommand = new RelayCommand<bool>(CancelTaskExchange);
            // Each row resolves the IDatabase registration from the locator instead of receiving
            // it, and the cancel command saves through it.
            _database = ViewModelLocator.Instance.GetInstance<IDatabase>();
            _task = task;
        }

        #region Properties
        
        public string FileName
        {
            // The null-conditional access gives null for a missing task, while Status and Type
            // fall back to string.Empty.
            get { return _task?.FileName; }
        }

        public string CreationTime
        {
            // ToString() formats the creation time in the current culture.
            get { return _task?.CreationTime.ToString(); }
        }

        public string Status
        {
            // The enum value is displayed through its GetDescription helper.
            get { return _task == null ? string.Empty : _task.Status.GetDescription(); }
        }

        public string Type
        {
            get { return _task == null ? string.Empty : _task.Type.GetDescription(); }
        }
        
        /// <summary>
        /// This is false when there is no task. It is not announced again after CancelTaskExchange
        /// changes the flag.
        /// </summary>
        public bool Canceled
        {
            get { return _task != null && _task.Canceled; }
        }

        public ICommand CancelTaskExchangeCommand
        {
            get { return _cancelTaskExchangeCommand; }
            private set
            {
                if (_cancelTaskExchangeCommand == value)
                    return;

                _cancelTaskExchangeCommand = value;
                OnPropertyChanged("CancelTaskExchangeCommand");
            }
        }

        #endregion

        private void CancelTaskExchange(bool value)
        {
            // The flag comes from the command parameter, so the same command both sets and clears
            // it. SaveChanges runs even when there is no task.
            if (_task != null)
                _task.Canceled = value;
            
            _database.SaveChanges();
        }

        /// <summary>
        /// An explicit backing delegate lets NonSerialized apply to the field, which keeps
        /// subscribed handlers out of serialization.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        #region PropertyChanged
        private ICommand _cancelTaskExchangeCommand;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // ?.Invoke reads the delegate once, so an unsubscribe just before the call cannot lead
            // to invoking null.
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion PropertyChanged
    }
}
