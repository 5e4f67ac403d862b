/*
 * Wraps a store movement position for binding and keeps an IsNew flag apart from the entity; both
 * setters notify only when the value really changes.
 */
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.Stores;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Store
{
    public class StoreMovementPositionDataModel : DataModel
    {
        private StoreMovementPosition _item;
        /// <summary>
        /// IsNew lives only in this wrapper and is never written to the position.
        /// </summary>
        private bool _isNew;

        public StoreMovementPosition Item
        {
            get { return _item; }
            set
            {
                if (_item == value) return;
                _item = value;
                RaisePropertyChanged(() => Item);
            }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value) return;
                _isNew = value;
                RaisePropertyChanged(() => IsNew);
            }
        }

        public StoreMovementPositionDataModel(StoreMovementPosition item)
        {
            Item = item;
        }
    }
}
