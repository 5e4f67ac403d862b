/*
 * Exposes a store movement document for display, deriving its date, source and destination store
 * names and position count from the wrapped entity.
 */
using System;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.Stores;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Store
{
    public class StoreMovementDocumentDataModel : DataModel
    {
        private StoreMovementDocument _item;

        public StoreMovementDocument Item
        {
            get { return _item; }
            set
            {
                if (_item == value) return;
                _item = value;
                // Replacing the document also raises the derived properties, because they hold no
                // state of their own.
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => SourceStoreName);
                RaisePropertyChanged(() => DistanceStoreName);
                RaisePropertyChanged(() => PositionCount);
                RaisePropertyChanged(() => Item);
            }
        }

        public StoreMovementDocumentDataModel(StoreMovementDocument item)
        {
            Item = item;
        }

        public DateTime? Date => Item?.Date;

        /// <summary>
        /// When no store is set, a fixed label is shown instead of a name.
        /// </summary>
        public string SourceStoreName => Item?.SourceStore?.Name ?? "Склад";

        public string DistanceStoreName => Item?.DistanceStore?.Name ?? "Склад";

        /// <summary>
        /// Unlike the other properties, this one needs Item and its MovementPositions to be set.
        /// </summary>
        public int PositionCount => Item.MovementPositions.Count;
    }
}
