/*
 * View model for a document that moves KIZ items from a source store to a destination store. Init
 * loads or creates a StoreMovementDocument, and Fill copies its stores, date and positions into
 * bindable properties and the MovementPositions collection. Positions are added through a
 * selection dialog, a barcode scan or an RFID scan, and removed with Delete. These edits stay in
 * the view model until IFrameDataViewModel.IsValid calls Save. Save compares the edited collection
 * with the document's stored positions, moves each affected KIZ entity through the store manager,
 * and saves the database.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Stores;
using Alnotor.RFID.KIZ.WPF.DataModels.Store;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Store
{
    /// <summary>
    /// Init must run before anything else, because Item stays null until then and Fill,
    /// GetDeletedPositions and Save all dereference it.
    /// </summary>
    public class AddStoreMovementViewModel : ViewModelBase<IStoreMovement>, IFrameDataViewModel
    {
        #region Поля

        private readonly IStoreManager _storeManager;
        private readonly IDatabase _database;
        private Alnotor.RFID.KIZ.DB.Store _distenceStore;
        private Alnotor.RFID.KIZ.DB.Store _sourceStore;
        private bool _isNew;
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        private ICommand _saveCommand;
        private ICommand _addCommand;
        private ICommand _deleteCommand;
        private ICommand _newBarcodeCommand;
        private ICommand _newRfid;
        private DateTime _date;
        private bool _isValid;
        private StoreMovementDocument _item;
        /// <summary>
        /// Placeholder "no store" entry. It is listed first in StoreList and returned by the store
        /// getters when no store is set, and the setters turn it back into null so it never reaches
        /// the document.
        /// </summary>
        private readonly DB.Store _nullStore = new DB.Store() { Name = "Склад" };
        /// <summary>
        /// Starts true; OnClose sets it to false and nothing in this class sets it back.
        /// </summary>
        private bool _isRfidEnable = true;
        #endregion

        #region Конструктор

        /// <summary>
        /// SaveCommand and CancelCommand are not created here, so they stay null unless assigned
        /// through their public setters.
        /// </summary>
        public AddStoreMovementViewModel(IStoreMovement view, IStoreManager storeManager, IDatabase database) : base(view)
        {
            _database = database;
            _storeManager = storeManager;
            AddCommand = new RelayCommand(Add);
            DeleteCommand = new RelayCommand<StoreMovementPositionDataModel>(Delete);
            MovementPositions = new ObservableCollection<StoreMovementPositionDataModel>();
            NewRfid = new RelayCommand<string>(NewRfidTag);
            NewBarcodeCommand = new RelayCommand<string>(NewBarCode);
            CloseCommand = new RelayCommand(OnClose);
        }
        #endregion

        #region Методы

        private void OnClose()
        {
            // The second notification fires even when the value was already false, so bindings are
            // refreshed either way.
            IsRfidEnable = false; RaisePropertyChanged(() => IsRfidEnable);
        }
        #endregion

        #region Свойства
        public bool IsRfidEnable
        {
            get { return _isRfidEnable; }

            set
            {
                if (_isRfidEnable == value)
                {
                    return;
                }

                _isRfidEnable = value;
                RaisePropertyChanged("IsRfidEnable");
            }
        }
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value)
                {
                    return;
                }

                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value)
                {
                    return;
                }

                _closeCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                {
                    return;
                }

                _cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (_saveCommand == value)
                {
                    return;
                }

                _saveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }

        public ICommand AddCommand
        {
            get { return _addCommand; }
            private set
            {
                if (_addCommand == value)
                {
                    return;
                }

                _addCommand = value;
                RaisePropertyChanged("AddCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            private set
            {
                if (_deleteCommand == value)
                {
                    return;
                }

                _deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        public ICommand NewBarcodeCommand
        {
            get { return _newBarcodeCommand; }
            set
            {
                if (_newBarcodeCommand == value)
                {
                    return;
                }

                _newBarcodeCommand = value;
                RaisePropertyChanged("NewBarcodeCommand");
            }
        }

        public ICommand NewRfid
        {
            get { return _newRfid; }
            private set
            {
                if (_newRfid == value)
                {
                    return;
                }

                _newRfid = value;
                RaisePropertyChanged("NewRfid");
            }
        }

        [Required(ErrorMessage = "Необходимо ввести дату")]
        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (_date.Equals(value))
                {
                    return;
                }

                _date = value;
                RaisePropertyChanged("Date");
            }
        }

        public ICollection<StoreMovementPositionDataModel> MovementPositions { get; private set; }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;
                RaisePropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Read from the global settings on every get, with no change notification of its own.
        /// </summary>
        public int ScanerTimeOut { get { return KIZSettings.Instance.ScanerTimeOut; } }

        public Alnotor.RFID.KIZ.DB.Store SourceStore
        {
            get { return _sourceStore ?? _nullStore; }
            set
            {
                // Changing the source while the list holds positions owned by the old source asks
                // the user first. Store ownership is compared by reference with the raw field,
                // which is null when the placeholder is selected.
                if (value != _sourceStore && MovementPositions.Any(x => x.Item.KIZEntity.Owner.Store == _sourceStore))
                {
                    if (ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion("В документе есть позиции измененного магазина... Удалить?"))
                    {
                        // ToArray takes a snapshot so that removing items does not modify the
                        // sequence being enumerated.
                        foreach (var v in MovementPositions.Where(x => x.Item.KIZEntity.Owner.Store == _sourceStore).ToArray())
                        {
                            MovementPositions.Remove(v);
                        }
                    }
                    else
                    {
                        // If the user declines, the field stays unchanged and the notification
                        // makes the picker show the old store again. For example, with source A
                        // holding two A positions, picking B and answering no leaves SourceStore
                        // at A.
                        RaisePropertyChanged(() => SourceStore); return;
                    }
                }
                _sourceStore = value == _nullStore ? null : value;
                RaisePropertyChanged("SourceStore");
            }
        }
        public Alnotor.RFID.KIZ.DB.Store DistanceStore
        {
            get { return _distenceStore ?? _nullStore; }
            set
            {
                if (_distenceStore == value)
                {
                    return;
                }

                // Unlike SourceStore, changing the destination does not touch positions, because
                // items are only checked against the source.
                _distenceStore = value == _nullStore ? null : value;
                RaisePropertyChanged("DistanceStore");
            }
        }

        public StoreMovementDocument Item
        {
            get { return _item; }
            private set
            {
                if (_item == value)
                {
                    return;
                }

                _item = value;
                RaisePropertyChanged("Item");
            }
        }

        public ICollection<Alnotor.RFID.KIZ.DB.Store> StoreList
        {
            get
            {
                // A new collection is built on every read, with the placeholder first. Init relies
                // on this order and skips the placeholder to choose the first real store.
                var result = new ExtendedObservableCollection<Alnotor.RFID.KIZ.DB.Store> { _nullStore };
                result.AddRange(_storeManager.StoreList);
                return result;
            }
        }

        #endregion

        #region Методы

        private void Delete(StoreMovementPositionDataModel obj)
        {
            // IsNew refers to the whole document, not the position. In an unsaved document,
            // removal needs no confirmation.
            if (IsNew || ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion("Отменить перемещение позиции?"))
            {
                MovementPositions.Remove(obj);
            }
        }

        private void Add()
        {
            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();
            // Both snapshots are taken before the dialog opens and passed to it together with the
            // source store, which may be null.
            var alreadyAdded = MovementPositions.Select(x => x.Item.KIZEntity).ToArray();
            var alreadyDeleted = GetDeletedPositions().Select(x => x.KIZEntity).ToArray();

            var dispatcher = Application.Current.Dispatcher;

            // BeginInvoke queues the dialog on the UI dispatcher, so it opens after the current
            // command handler returns.
            dispatcher.BeginInvoke(new Action(() =>
            {
                selectDialog.ShowDialog(ViewCore, _sourceStore, alreadyAdded, alreadyDeleted, false);
                // A null selection adds nothing.
                if (selectDialog.SelectedKizes == null)
                {
                    return;
                }

                foreach (var kiz in selectDialog.SelectedKizes)
                {
                    var item = new StoreMovementPosition
                    {
                        MovementDocument = Item,
                        KIZEntity = kiz
                    };

                    // Positions marked IsNew are the ones GetAddedPositions returns and Save moves
                    // to the destination.
                    MovementPositions.Add(new StoreMovementPositionDataModel(item) { IsNew = true });
                }
            }));
        }

        private void NewBarCode(string obj)
        {
            // A barcode is matched by SignNum. An unknown code yields null, which AddKiz ignores.
            var kiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignNum == obj);
            AddKiz(kiz);
        }

        private void NewRfidTag(string obj)
        {
            // An RFID tag is matched by its TID. As with barcodes, an unmatched tag is ignored.
            var kiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignTID == obj);
            AddKiz(kiz);
        }

        private void AddKiz(KIZEntity kiz)
        {
            var ostKiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZListForSale(_sourceStore);
            var alreadyAdded = MovementPositions.Select(x => x.Item.KIZEntity).ToArray();
            var alreadyDeleted = GetDeletedPositions().Select(x => x.KIZEntity).ToArray();

            // Duplicates are rejected, so scanning the same tag twice adds it once.
            if (kiz != null && !alreadyAdded.Contains(kiz))
            {
                // An item is accepted if it is available for sale in the source store, or if it
                // was a stored position removed during this edit. The second case lets the user
                // undo a removal before saving.
                if (ostKiz.Contains(kiz) || alreadyDeleted.Contains(kiz))
                {
                    var item = new StoreMovementPosition
                    {
                        MovementDocument = Item,
                        KIZEntity = kiz
                    };

                    MovementPositions.Add(new StoreMovementPositionDataModel(item) { IsNew = true });
                }
            }
        }

        public IEnumerable<StoreMovementPosition> GetDeletedPositions()
        {
            // Returns stored positions that no longer appear among the non-new list entries. For
            // example, if the document holds P1, P2 and P3, and the user removed P2 and added N1,
            // the result is P2. Fill wraps the document's own position objects, which is what lets
            // this comparison match them.
            return Item.MovementPositions.Except(MovementPositions.Where(x => !x.IsNew).Select(x => x.Item)).ToArray();
        }

        public IEnumerable<StoreMovementPosition> GetAddedPositions()
        {
            return MovementPositions.Where(x => x.IsNew).Select(x => x.Item).ToArray();
        }

        /// <summary>
        /// Save only runs through IFrameDataViewModel.IsValid in this class.
        /// </summary>
        private void Save()
        {
            Item.DistanceStore = _distenceStore;
            // The previously saved source is captured before Item.SourceStore is overwritten, so
            // removed positions can be returned to it.
            var savedSourceStore = Item.SourceStore;
            Item.SourceStore = _sourceStore;
            Item.Date = Date;

            // Deletions must be computed before added positions are put into
            // Item.MovementPositions. Otherwise those new positions would be missing from the
            // non-new set and would be treated as deleted.
            foreach (var v in GetDeletedPositions())
            {
                Item.MovementPositions.Remove(v);
                // Undoing a stored position sends the item back to the source store it was saved
                // with, even if the source was changed during editing.
                _storeManager.MoveToStore(v.KIZEntity, savedSourceStore);
            }

            foreach (var v in GetAddedPositions())
            {
                Item.MovementPositions.Add(v);
                _storeManager.MoveToStore(v.KIZEntity, _distenceStore);
            }

            // Only a new document is registered with the database, and IsNew is cleared below so a
            // later save does not add it again.
            if (IsNew)
            {
                _database.StoreMovementDocuments.Add(Item);
            }


            _database.SaveChanges();
            // Refilling rebuilds the list from the saved document, so every position loses its
            // IsNew flag and counts as stored from then on.
            Fill();
            IsNew = false; RaisePropertyChanged(() => IsNew);
        }

        public void Init(StoreMovementDocument storeMovementDocument = null)
        {
            // Without a document, a new one is created with the first real store as its
            // destination. A supplied document is used as it is.
            if (storeMovementDocument == null)
            {
                Item = new StoreMovementDocument();
                IsNew = true;
                Item.DistanceStore = StoreList.FirstOrDefault(x => x != _nullStore);
            }
            else
            {
                Item = storeMovementDocument;
            }

            Fill();
        }

        private void Fill()
        {
            // Clearing first keeps repeated refreshes from duplicating entries. It also means the
            // SourceStore setter below finds no positions, so it never shows its question during a
            // load.
            MovementPositions.Clear();
            DistanceStore = Item.DistanceStore;
            SourceStore = Item.SourceStore;
            Date = Item.Date;

            foreach (StoreMovementPosition storeDocumentPosition in Item.MovementPositions)
            {
                // Loaded positions are wrapped without IsNew, which marks them as already stored.
                MovementPositions.Add(new StoreMovementPositionDataModel(storeDocumentPosition));
            }
        }

        protected override string GetError(string memberName)
        {
            // Reports no error for any member.
            return "";
        }

        public void RefreshData()
        {
            // Reloads from Item and discards any unsaved edits in the list and properties.
            Fill();
        }

        bool IFrameDataViewModel.IsValid()
        {
            // The IsValid flag is set from outside this class. Only when it is true does the
            // document get saved, and the method reports whether that happened.
            if (IsValid)
            {
                Save();
                return true;
            }
            return false;
        }
        #endregion
    }
}
