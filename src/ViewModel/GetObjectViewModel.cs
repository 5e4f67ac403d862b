/*
 * Drives a modal pick-one dialog. ShowDialog puts the default into Value, gives this dialog's
 * SelectCommand to every selectable item, including those inside CollectionContainer groups, shows
 * the view, and returns Value. Select stores the clicked object and closes, so the caller gets the
 * chosen item, or the default if the dialog is closed without a choice. AddCommand runs whatever
 * action the caller placed in addCommandAction.
 */
using System;
using System.Collections;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using System.Windows.Data;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class GetObjectViewModel : ViewModel<IGetObject>
    {
        public GetObjectViewModel(IGetObject view)
            : base(view)
        {
            SelectCommand = new RelayCommand<object>(Select);
            AddCommand = new RelayCommand(addCommand);
        }

        private Action _addCommandAction;

        public Action addCommandAction
        {
            get { return _addCommandAction; }
            set
            {
                if (_addCommandAction == value)
                    return;
                _addCommandAction = value;
                RaisePropertyChanged("addCommandAction");
            }
        }

        /// <summary>
        /// Does nothing when the caller has not assigned an action.
        /// </summary>
        private void addCommand()
        {
            addCommandAction?.Invoke();
        }

        private ICommand _addCommand;

        public ICommand AddCommand
        {
            get { return _addCommand; }
            set
            {
                if (_addCommand == value)
                    return;
                _addCommand = value;
                RaisePropertyChanged("AddCommand");
            }
        }

        private ICommand _selectCommand;

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value)
                    return;
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        private bool _allowAdding;

        public bool AllowAdding
        {
            get { return _allowAdding; }
            set
            {
                if (_allowAdding == value)
                    return;
                _allowAdding = value;
                RaisePropertyChanged("AllowAdding");
            }
        }

        private IEnumerable _items;

        public IEnumerable Items
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        private object _value;

        public object Value
        {
            get { return _value; }
            set
            {
                // Uses object.Equals, so an equal value, such as a boxed number equal to the
                // current one, raises no change.
                if (object.Equals(_value, value))
                    return;
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Показывает диалоговое окно
        /// </summary>
        /// <param name="def">Default</param>
        /// <param name="items">MUST BE List of DataModel, but can be wither List of object, but will be cheked for DataModel</param>
        /// <param name="owner">Dialog parent</param>
        public object ShowDialog(object def, ICollection items, object owner)
        {
            // Items that implement IDataModelCommand get this SelectCommand, so clicking one calls
            // Select. Members of a CollectionContainer are wired the same way, and other items are
            // left untouched.
            if (items != null)
                foreach (var item in items)
                {
                    if (item is IDataModelCommand)
                        (item as IDataModelCommand).SelectCommand = SelectCommand;

                    var collectionContainer = item as CollectionContainer;
                    if (collectionContainer != null)
                    {
                        foreach (var element in collectionContainer.Collection.OfType<IDataModelCommand>())
                        {
                            element.SelectCommand = SelectCommand;
                        }
                    }
                }

            // Set before showing, so if the dialog closes without a selection, the default is what
            // gets returned.
            Value = def;
            Items = items;
            ViewCore.ShowDialog(owner);
            // Read after the view's ShowDialog returns, so it holds either the selected object or
            // the default.
            return Value;
        }

        /// <summary>
        /// Replaces the list without wiring SelectCommand into the new items, unlike ShowDialog.
        /// </summary>
        public void RefreshList(ICollection items)
        {
            Items = items;
        }

        private void Select(object obj)
        {
            Value = obj;
            ViewCore.Close();
        }

        public void Close()
        {
            ViewCore.Close();
        }
    }
}
