/*
 * Holds one SaleDocument for editing, together with a SalePositionDataModel for each of its
 * positions. Assigning Item loads the header fields and rebuilds the child collection. Save writes
 * the header and positions back into Item, removes positions dropped from the collection and
 * appends new ones. It then passes the document and the removed positions to the sales manager and
 * reloads; RollBack only reloads, discarding edits. A placeholder store stands for having no
 * store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    public class SalesDocumentDataModel : DataModel, ILockable
    {
        private SaleDocument _item;
        private Store _store;
        /// <summary>
        /// Placeholder shown in place of a null store; the Store setter turns it back into null.
        /// </summary>
        private readonly Store _nullStore = new Store() { Name = "Склад" };
        private bool _isNew;
        private string _docNumber;
        private System.DateTime _createDateTime;
        private SaleDocStatus _status;

        public SalesDocumentDataModel()
        {
            // Keeps Count and CanChangeStore in step with additions and removals.
            _positions.CollectionChanged += _positions_CollectionChanged;
        }

        private void _positions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => CanChangeStore);
            RaisePropertyChanged(nameof(Count));
        }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value)
                    return;

                _isNew = value;
                RaisePropertyChanged(nameof(IsNew));
            }
        }

        [Required]
        public string DocNumber
        {
            get { return _docNumber; }
            set
            {
                if (_docNumber == value)
                    return;

                _docNumber = value;
                RaisePropertyChanged(nameof(DocNumber));
            }
        }
        public string StoreName
        {
            get { return Store?.Name ?? "Склад"; }
        }


        public Store Store
        {
            get { return _store ?? _nullStore; }
            set
            {
                if (_store == value)
                    return;

                // Choosing the placeholder stores null, and ApplyChanges writes _store rather than
                // Store, so the entity never receives the placeholder.
                _store = (value == _nullStore) ? null : value;

                RaisePropertyChanged(nameof(StoreName));
                RaisePropertyChanged(nameof(Store));
            }
        }

        public ICollection<Store> StoreList
        {
            get
            {
                // A new list is built on each read, with the placeholder first and then the store
                // manager's stores.
                var resultList = new ExtendedObservableCollection<Store> { _nullStore };
                resultList.AddRange(ViewModelLocator.Instance.GetInstance<IStoreManager>().StoreList);
                return resultList;
            }
        }

        public DateTime CreateDateTime
        {
            get { return _createDateTime; }
            set
            {
                if (_createDateTime == value)
                    return;

                _createDateTime = value;
                RaisePropertyChanged(nameof(CreateDateTimeString));
                RaisePropertyChanged(nameof(CreateDateTime));
            }
        }
        public string CreateDateTimeString { get { return CreateDateTime.ToShortDateString(); } }

        public SaleDocStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                    return;

                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        public SaleDocument Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;

                _item = value;
                RaisePropertyChanged(nameof(Count));
                RaisePropertyChanged(nameof(IsLocked));
                RaisePropertyChanged(nameof(LockDateTime));
                RaisePropertyChanged(nameof(Item));
                RefreshData();
            }
        }

        public int Count
        {
            // 0 while no document is loaded; otherwise the number of child positions, including
            // unsaved new ones.
            get { return Item == null ? 0 : _positions.Count; }
        }

        public bool CanChangeStore { get { return _positions.Count == 0; } }

        private ObservableCollection<SalePositionDataModel> _positions = new ObservableCollection<SalePositionDataModel>();
        public ObservableCollection<SalePositionDataModel> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions == value)
                    return;
                // The change handler moves to the new collection, so the old one no longer drives
                // Count and CanChangeStore updates.
                _positions.CollectionChanged -= _positions_CollectionChanged;
                _positions = value;
                _positions.CollectionChanged += _positions_CollectionChanged;
                RaisePropertyChanged(nameof(Count));
                RaisePropertyChanged(nameof(CanChangeStore));
                RaisePropertyChanged(nameof(Positions));
            }
        }

        public bool IsLocked
        {
            // Lock state is read from and written to the entity directly, so these properties
            // require Item to be set.
            get { return _item.IsLocked; }
            set
            {
                if (IsLocked == value)
                    return;

                _item.IsLocked = value;
                RaisePropertyChanged(() => IsLocked);
                RaisePropertyChanged(nameof(IsLocked));
            }
        }

        public DateTime? LockDateTime
        {
            get { return _item.LockDateTime; }
            set
            {
                if (LockDateTime == value)
                    return;

                _item.LockDateTime = value;
                RaisePropertyChanged(nameof(LockDateTime));
            }
        }

        private void RefreshData()
        {
            // Children are rebuilt from the entity, so unsaved new positions and edits are
            // dropped; children made here keep IsNew false.
            _positions.Clear();
            foreach (var i in _item.Positions)
            {
                _positions.Add(new SalePositionDataModel(this) { Item = i });
            }

            DocNumber = Item.DocNumber;
            Store = Item.Store;
            CreateDateTime = Item.CreateDateTime;
            Status = Item.Status;

            RaisePropertyChanged(() => CanChangeStore);
        }

        private IEnumerable<SalePosition> ApplyChanges()
        {
            Item.DocNumber = DocNumber;
            Item.CreateDateTime = CreateDateTime;
            Item.Status = Status;
            Item.Store = _store;

            // Deleted positions are worked out and removed from Item before any new ones are
            // added; the same array is returned so the sales manager receives them.
            var deletedPos = GetDeletedPositions();
            if (deletedPos != null)
                foreach (var i in deletedPos)
                {
                    Item.Positions.Remove(i);
                }

            foreach (var model in Positions)
            {
                // Every child writes its values back, but only new ones are appended, since
                // existing ones already belong to Item.Positions.
                model.ApplyChanges();
                if (model.IsNew)
                    Item.Positions.Add(model.Item);
            }

            return deletedPos;
        }

        public void Save()
        {
            var deletedPositions = ApplyChanges();
            ViewModelLocator.Instance.GetInstance<ISalesManager>().SaveSaleDocument(Item, deletedPositions);
            // After the save, the document counts as stored, and RefreshData rebuilds the children
            // from the saved entity with IsNew false.
            if (IsNew)
                IsNew = false;
            RefreshData();
        }

        public void Delete(IDatabase database)
        {
            ViewModelLocator.Instance.GetInstance<ISalesManager>().DeleteSaleDocument(Item);
        }

        public void RollBack()
        {
            // Reloading from Item throws away every edit made since the last load or save.
            RefreshData();
        }

        /// <summary>
        /// Returns the entity positions that no existing child still wraps. Example: Item holds A,
        /// B and C, and the collection holds children for A and C plus a new child D; Except drops
        /// A and C, ignores D, and returns B.
        /// </summary>
        public IEnumerable<SalePosition> GetDeletedPositions()
        {
            return
                Item.Positions.Except(
                    Positions.Where(x => !x.IsNew)
                             .Select(x => x.Item)).ToArray();
        }
    }
}
