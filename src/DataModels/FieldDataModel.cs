/*
 * Abstract base that adds a bindable HasModel state to an entity row with edit, delete and select
 * commands; the copy command stays null.
 */
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public abstract class FieldDataModel<T>: DataModelBase<T>
    {

        public FieldDataModel(T item, ICommand edit, ICommand delete, ICommand select, HasModelState hasModel)
            : base(item, edit, delete, select)
        {
            HasModel = hasModel;
        }

        private HasModelState _hasModel;
        public HasModelState HasModel
        {
            get { return _hasModel; }
            set
            {
                if (_hasModel == value) return;
                _hasModel = value;
                RaisePropertyChanged("HasModel");
            }
        }
        
    }
}
