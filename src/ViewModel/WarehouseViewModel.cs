/*
 * Drives the warehouse screen. It builds a list of stock rows from the database's filtered
 * remains, filtered by the chosen store and optionally grouped by model. It also exposes commands
 * that add, delete, recover and print labels for rows, and that hand selected rows to sale or move
 * documents. Every refresh works by raising a WarehouseItems change; the getter then rebuilds the
 * shared _warehouseItems collection and puts Selected back. Commands act on the rows in
 * SelectedRows, or, when that is empty, on the single item from GetCurrent, and the CanExec
 * properties tell the view the same rule. View options live in the KIZSettings configuration, and
 * the license subscription made in the constructor is removed by CloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.HardTypes;
using Alnotor.RFID.KIZ.WPF.Controls;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.DataModels.KIZ;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Store;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Serves as the view model for the IWarehouse view and as a printable view model whose Print
    /// call goes straight to the view.
    /// </summary>
    public class WarehouseViewModel : ViewModelBase<IWarehouse>, IPrintableViewModel
    {
        private readonly IDatabase _database;
        private readonly IMessageService _messageService;
        private readonly ILicenseService _licenseService;
        private readonly INotificationService _notifyService;
        private readonly IKIZManager _kizManager;

        public WarehouseViewModel(IWarehouse view, IDatabase database, INotificationService notifyService, IMessageService messageService,
                                  ILicenseService licenseService, IKIZManager kizManager)
            : base(view)
        {
            _database = database;
            _notifyService = notifyService;
            _messageService = messageService;
            _licenseService = licenseService;
            // This handler is detached in OnClose, which CloseCommand runs; the view must trigger
            // that command for the subscription to end.
            _licenseService.Changed += _licenseService_Changed;
            _kizManager = kizManager;
            DoMarkingCommand = new RelayCommand(DoMarking);
            TestMarking = new RelayCommand(() =>
            {
                // Resolves the dialog through the locator each time the command runs, so each run
                // gets whatever instance the locator returns at that moment.
                var instance = ViewModelLocator.Instance.GetInstance<DressModelViewViewModel>();
                instance.ShowDialog(ViewCore);
            });
            SelectCommand = new RelayCommand<WarehouseItemDataModel>(SelectItem);
            DeleteCommand = new RelayCommand<WarehouseItemDataModel>(DeleteItem);
            RecoverCommand = new RelayCommand<WarehouseItemDataModel>(RecoverItem);
            CloseCommand = new RelayCommand(OnClose);
            LoadCommand = new RelayCommand(OnLoad);

            DeleteRangeCommand = new RelayCommand(DeleteRange);
            RecoverRangeCommand = new RelayCommand(RecoverRange);
            WholeSaleRangeCommand = new RelayCommand(WholesaleRange);
            RetailRangeCommand = new RelayCommand(RetailRange);
            MoveToStoreRangeCommand = new RelayCommand(MoveToStoreRange);
            PrintLabelRangeCommand = new RelayCommand(PrintLabelRangeItem);

            // Starts on the allStore sentinel, so the first WarehouseItems read applies no store
            // filter and shows remains from every store.
            _store = allStore;
            AddNewStoreCommand = new RelayCommand(AddNewStore);

            // SelectedRows must exist before any CanExec property is read, because CanExec reads
            // its Count without a null check.
            SelectedRows = new ExtendedObservableCollection<WarehouseItemDataModel>();

            // The handler is attached to this particular collection instance, so changes to its
            // contents refresh IsSelection and the CanExec flags.
            SelectedRows.CollectionChanged += SelectedRows_CollectionChanged;
        }

        /// <summary>
        /// Opens the add-store dialog and then selects the new store, or restores the previous
        /// selection when the dialog returns null.
        /// </summary>
        private void AddNewStore()
        {
            // Keeps the current store, because the StoreList change raised below makes the view
            // re-read a freshly built list.
            var saveStore = Store;
            var addStore = ViewModelLocator.Instance.GetInstance<AddStoreViewModel>();
            var newStore = addStore.ShowDialog(ViewCore, null);
            RaisePropertyChanged(() => StoreList);
            if (newStore != null)
                Store = newStore;
            else
                Store = saveStore;
        }

        /// <summary>
        /// Runs on every add, remove or reset of SelectedRows, so the selection-based flags follow
        /// the multi-row selection.
        /// </summary>
        private void SelectedRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("IsSelection");
            RaiseCanExec();
        }

        /// <summary>
        /// Refreshes only the three CanExec flags that depend on selection; CanExecSale is raised
        /// separately by the Current and SelectedRows setters.
        /// </summary>
        private void RaiseCanExec()
        {
            RaisePropertyChanged(CanExecPropertyName);
            RaisePropertyChanged(CanExecDeletePropertyName);
            RaisePropertyChanged(CanExecRecoverPropertyName);
        }

        /// <summary>
        /// True when exactly one row is multi-selected, or when none are and a focused Current item
        /// exists. For example, two selected rows give false, and zero selected rows with Current
        /// set give true.
        /// </summary>
        public bool CanExec
        {
            get
            {
                var current = Current;
                var selectedRows = SelectedRows;
                if (selectedRows.Count == 1)
                {
                    return true;
                }

                if (current != null && selectedRows.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// With a single target it checks whether that item can be deleted. With two or more
        /// selected rows it only reports that a selection exists, and DeleteRange decides row by
        /// row.
        /// </summary>
        public bool CanExecDelete
        {
            get
            {
                if (CanExec)
                {
                    // GetCurrent can return null here, for example with one selected row while
                    // Selected and Current are both null; CanDelete then yields false.
                    return CanDelete(GetCurrent());
                }

                return IsSelection;
            }
        }

        private readonly string CanExecPropertyName = "CanExec";
        private readonly string CanExecDeletePropertyName = "CanExecDelete";
        private readonly string CanExecRecoverPropertyName = "CanExecRecover";

        /// <summary>
        /// Follows the same single-target versus multi-selection rule as CanExecDelete, using the
        /// recover check.
        /// </summary>
        public bool CanExecRecover
        {
            get
            {
                if (CanExec)
                {
                    return CanRecover(GetCurrent());
                }

                return IsSelection;
            }
        }

        /// <summary>
        /// Sale and move commands are allowed for any single target or any multi-selection;
        /// TryGetKizListForDoc later checks whether KIZ codes exist.
        /// </summary>
        public bool CanExecSale
        {
            get
            {
                return CanExec || IsSelection;
            }
        }

        /// <summary>
        /// Used by DeleteRange when no rows are multi-selected, so it deletes only the item that
        /// GetCurrent resolves.
        /// </summary>
        private void DeleteCurrent()
        {
            var item = GetCurrent();
            if (CanDelete(item))
            {
                DeleteItem(item);
            }
        }

        /// <summary>
        /// Used by RecoverRange when no rows are multi-selected.
        /// </summary>
        private void RecoveryCurrent()
        {
            var item = GetCurrent();
            if (CanRecover(item))
            {
                RecoverItem(item);
            }
        }

        /// <summary>
        /// Resolves the single target of an action: Selected if it is set, otherwise Current, and
        /// null whenever CanExec is false. With two selected rows this returns null even if
        /// Selected is set.
        /// </summary>
        private WarehouseItemDataModel GetCurrent()
        {
            if (CanExec)
            {
                var selected = Selected;
                var current = Current;
                if (selected != null)
                {
                    return selected;
                }
                if (current != null)
                {
                    return current;
                }
            }
            return null;
        }

        /// <summary>
        /// Bound to LoadCommand; it triggers the first rebuild of WarehouseItems through the
        /// property change.
        /// </summary>
        private void OnLoad()
        {
            WarehouseWasChanged();
        }

        private void OnClose()
        {
            _licenseService.Changed -= _licenseService_Changed;
        }

        private string _searchText;
        /// <summary>
        /// Only stores the text and raises its change; nothing in this class filters by it.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// allStore is the "show every store" choice and nullStore stands for remains with no
        /// store. Both are in-memory sentinels that appear only in StoreList.
        /// </summary>
        private DB.Store allStore = new DB.Store { Name = "Все" };
        private DB.Store nullStore = new DB.Store { Name = "Склад" };
        private DB.Store _store;
        /// <summary>
        /// The getter maps a null _store back to nullStore, so the view always has a list entry to
        /// show. The setter stores nullStore as null, so the WarehouseItems filter x.Store ==
        /// _store matches remains that have no store.
        /// </summary>
        public DB.Store Store
        {
            get
            {
                return _store ?? nullStore;
            }
            set
            {
                if (_store == value)
                {
                    return;
                }
                _store = value == nullStore ? null : value;
                // Raising these names makes the view re-read the commands and the item list, and
                // the list is rebuilt for the new store.
                RaisePropertyChanged("AddCommand");
                RaisePropertyChanged("WarehouseItems");
                RaisePropertyChanged("MarkingCommand");
                RaisePropertyChanged("MarkingRestCommand");
                RaisePropertyChanged("Store");


            }
        }

        /// <summary>
        /// Builds a new collection on every read, with the two sentinels first and then the stores
        /// from the store manager, so reading it again after AddNewStore picks up a newly created
        /// store.
        /// </summary>
        public ICollection<DB.Store> StoreList
        {
            get
            {
                var result = new ExtendedObservableCollection<DB.Store> { allStore, nullStore };
                result.AddRange(_database.DatabaseManagerFactory.StoreManager.StoreList);
                return result;
            }
        }

        /// <summary>
        /// Grid layout text kept in the KIZSettings configuration and saved as soon as it changes;
        /// an equal value is ignored so no save happens.
        /// </summary>
        public string GridSettings
        {
            get { return ConfigBase<KIZSettings>.Instance.WarehouseGridView; }
            set
            {
                if (string.Equals(GridSettings, value, StringComparison.Ordinal))
                {
                    return;
                }

                ConfigBase<KIZSettings>.Instance.WarehouseGridView = value;
                ConfigBase<KIZSettings>.Instance.Save();
                RaisePropertyChanged("GridSettings");
            }
        }

        /// <summary>
        /// When false, WarehouseItems hides remains whose marked and unmarked counts are both zero.
        /// The setting is changed in configuration, and the list is re-read at once.
        /// </summary>
        public bool SelectionNotNull
        {
            get { return ConfigBase<KIZSettings>.Instance.WarehouseSelectionNotNull; }
            set
            {
                if (SelectionNotNull == value)
                {
                    return;
                }
                ConfigBase<KIZSettings>.Instance.WarehouseSelectionNotNull = value;

                RaisePropertyChanged("WarehouseItems");
                RaisePropertyChanged("AddCommand");
                RaisePropertyChanged("MarkingCommand");
                RaisePropertyChanged("MarkingRestCommand");
                RaisePropertyChanged("SelectionNotNull");
            }
        }

        /// <summary>
        /// Reading this migrates the obsolete IsTableMode flag once. If it is still set, the mode
        /// becomes Table, the flag is cleared and the configuration is saved, so later reads return
        /// the stored mode directly.
        /// </summary>
        public WarehouseViewMode ViewMode
        {
            get
            {
                if (ConfigBase<KIZSettings>.Instance.WarehouseIsTableMode)
                {
                    ConfigBase<KIZSettings>.Instance.WarehouseViewMode = WarehouseViewMode.Table;
                    ConfigBase<KIZSettings>.Instance.WarehouseIsTableMode = false;
                    ConfigBase<KIZSettings>.Instance.Save();
                }
                return ConfigBase<KIZSettings>.Instance.WarehouseViewMode;
            }
            set
            {
                // The comparison goes through the getter, so the legacy migration above can run
                // before the new value is applied.
                if (ViewMode == value)
                {
                    return;
                }

                ConfigBase<KIZSettings>.Instance.WarehouseViewMode = value;
                ConfigBase<KIZSettings>.Instance.Save();
                RaisePropertyChanged(() => ViewMode);
                RaisePropertyChanged("ViewMode");
            }
        }


        /// <summary>
        /// Still writes the legacy flag; the next ViewMode read turns a true value into the Table
        /// mode and clears it.
        /// </summary>
        [Obsolete("Использовать ViewMode")]
        public bool IsTableMode
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.WarehouseIsTableMode;
            }
            set
            {
                if (IsTableMode == value)
                {
                    return;
                }

                ConfigBase<KIZSettings>.Instance.WarehouseIsTableMode = value;
                RaisePropertyChanged("IsTableMode");
            }
        }

        /// <summary>
        /// Switching grouping makes WarehouseItems rebuild, with one row per model group instead of
        /// one row per remain.
        /// </summary>
        public bool IsGroupByModel
        {
            get { return ConfigBase<KIZSettings>.Instance.WarehouseIsGroupByModel; }
            set
            {
                if (IsGroupByModel == value)
                {
                    return;
                }

                ConfigBase<KIZSettings>.Instance.WarehouseIsGroupByModel = value;
                RaisePropertyChanged(() => WarehouseItems);
                RaisePropertyChanged("WarehouseItems");
                RaisePropertyChanged("AddCommand");
                RaisePropertyChanged("MarkingCommand");
                RaisePropertyChanged("MarkingRestCommand");
                RaisePropertyChanged("IsGroupByModel");
            }
        }

        /// <summary>
        /// AdminMode and NormalMode are always opposite, both read live from configuration, so the
        /// view can bind visibility to either one.
        /// </summary>
        public bool AdminMode
        {
            get { return ConfigBase<KIZSettings>.Instance.AdminMode; }
        }

        public bool NormalMode
        {
            get
            {
                return !ConfigBase<KIZSettings>.Instance.AdminMode;
            }
        }

        /// <summary>
        /// Re-raised by the license Changed handler, so the view updates when the license state
        /// changes at run time.
        /// </summary>
        public bool ShowAsFullLicense
        {
            get
            {
                return _licenseService.IsDemo || _licenseService.IsRfidDeviceLicensed;
            }
        }

        /// <summary>
        /// This single collection instance is returned by every WarehouseItems read and refilled
        /// with ReplaceRange. The Marking commands' can-execute checks look at its last contents.
        /// </summary>
        private ExtendedObservableCollection<WarehouseItemDataModel> _warehouseItems = new ExtendedObservableCollection<WarehouseItemDataModel>();

        private ExtendedObservableCollection<WarehouseItemDataModel> _selectedRows;
        /// <summary>
        /// The setter raises every selection-dependent flag. CollectionChanged stays attached only
        /// to the instance created in the constructor.
        /// </summary>
        public ExtendedObservableCollection<WarehouseItemDataModel> SelectedRows
        {
            get { return _selectedRows; }
            set
            {
                if (_selectedRows == value)
                {
                    return;
                }
                _selectedRows = value;
                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("CanExecSale");
                RaisePropertyChanged("IsSelection");
                RaisePropertyChanged("SelectedRows");
            }
        }

        private ICommand _doMarkingCommand;
        public ICommand DoMarkingCommand
        {
            get { return _doMarkingCommand; }
            private set
            {
                if (_doMarkingCommand == value)
                {
                    return;
                }
                _doMarkingCommand = value;
                RaisePropertyChanged("DoMarkingCommand");
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                // Created lazily on first read and then reused. The dialog title names the target
                // store: for the allStore or nullStore sentinel the warehouse form is used,
                // otherwise the store's name.
                return _addCommand ?? (_addCommand = new RelayCommand(() =>
                        {
                            var str = "Добавление изделия";
                            if (Store == null || Store == nullStore || Store == allStore)
                            {
                                str += " на склад";
                            }
                            else
                            {
                                str += " в " + Store.Name;
                            }
                            GetInstance<AddToWarehouseViewModel>()
                                .ShowDialog(
                                    dressModels =>
                                    {
                                        try
                                        {
                                            // A LicenseException from adding models is swallowed,
                                            // and the list is still refreshed so any models added
                                            // before the exception show up.
                                            AddDataModels(dressModels);
                                        }
                                        catch (LicenseException){}
                                        WarehouseWasChanged();
                                    }, str);
                        }));
            }
        }

        private ICommand _exportCommand;

        private ICommand _markingCommand;
        public ICommand MarkingCommand
        {
            get
            {
                // Can execute only while the last built item list is non-empty. The rest variant
                // below opens the same dialog with a true flag.
                return _markingCommand ?? (_markingCommand = new RelayCommand(() =>
                {
                    GetInstance<MarkingViewModel>().ShowDialog(ViewCore);
                }, () => _warehouseItems.Any()));
            }
        }

        private ICommand _markingrestCommand;
        public ICommand MarkingRestCommand
        {
            get
            {
                return _markingrestCommand ?? (_markingrestCommand = new RelayCommand(() =>
                {
                    GetInstance<MarkingViewModel>().ShowDialog(ViewCore, true);
                }, () => _warehouseItems.Any()));
            }
        }

        private ICommand _testMarking;
        public ICommand TestMarking
        {
            get { return _testMarking; }
            private set
            {
                if (_testMarking == value)
                {
                    return;
                }
                _testMarking = value;
                RaisePropertyChanged("TestMarking");
            }
        }

        private ICommand _selectCommand;
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            private set
            {
                if (_selectCommand == value)
                {
                    return;
                }
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        private ICommand _deleteCommand;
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

        private ICommand _recoverCommand;
        public ICommand RecoverCommand
        {
            get { return _recoverCommand; }
            private set
            {
                if (_recoverCommand == value)
                {
                    return;
                }
                _recoverCommand = value;
                RaisePropertyChanged("RecoverCommand");
            }
        }

        private ICommand _closeCommand;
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

        private ICommand _loadCommand;
        public ICommand LoadCommand
        {
            get { return _loadCommand; }
            set
            {
                if (_loadCommand == value)
                {
                    return;
                }
                _loadCommand = value;
                RaisePropertyChanged("LoadCommand");
            }
        }

        private ICommand _deleteRangeCommand;
        public ICommand DeleteRangeCommand
        {
            get { return _deleteRangeCommand; }
            private set
            {
                if (_deleteRangeCommand == value)
                {
                    return;
                }
                _deleteRangeCommand = value;
                RaisePropertyChanged("DeleteRangeCommand");
            }
        }

        private ICommand _recoverRangeCommand;
        public ICommand RecoverRangeCommand
        {
            get { return _recoverRangeCommand; }
            private set
            {
                if (_recoverRangeCommand == value)
                {
                    return;
                }
                _recoverRangeCommand = value;
                RaisePropertyChanged("RecoverRangeCommand");
            }
        }

        private ICommand _wholeSaleRangeCommand;
        public ICommand WholeSaleRangeCommand
        {
            get { return _wholeSaleRangeCommand; }
            private set
            {
                if (_wholeSaleRangeCommand == value)
                {
                    return;
                }
                _wholeSaleRangeCommand = value;
                RaisePropertyChanged("WholeSaleRangeCommand");
            }
        }

        private ICommand _retailRangeCommand;
        public ICommand RetailRangeCommand
        {
            get { return _retailRangeCommand; }
            private set
            {
                if (_retailRangeCommand == value)
                {
                    return;
                }
                _retailRangeCommand = value;
                RaisePropertyChanged("RetailRangeCommand");
            }
        }

        private ICommand _addNewStoreCommand;
        public ICommand AddNewStoreCommand
        {
            get { return _addNewStoreCommand; }
            private set
            {
                if (_addNewStoreCommand == value)
                {
                    return;
                }
                _addNewStoreCommand = value;
                RaisePropertyChanged("AddNewStoreCommand");
            }
        }

        private ICommand _moveToStoreRangeCommand;
        public ICommand MoveToStoreRangeCommand
        {
            get { return _moveToStoreRangeCommand; }
            private set
            {
                if (_moveToStoreRangeCommand == value)
                {
                    return;
                }
                _moveToStoreRangeCommand = value;
                RaisePropertyChanged("MoveToStoreRangeCommand");
            }
        }

        private ICommand _printLabelRangeCommand;
        public ICommand PrintLabelRangeCommand
        {
            get { return _printLabelRangeCommand; }
            private set
            {
                if (_printLabelRangeCommand == value)
                {
                    return;
                }
                _printLabelRangeCommand = value;
                RaisePropertyChanged("PrintLabelRangeCommand");
            }
        }

        /// <summary>
        /// Every read rebuilds the rows from the database: filter by store (allStore means no
        /// filter), drop empty remains unless SelectionNotNull, then wrap each remain, or each
        /// group of remains per model, in a row. Each row gets this view model and the callbacks
        /// GetGtinForModel, AddOneMore and WarehouseWasChanged.
        /// </summary>
        public IEnumerable<WarehouseItemDataModel> WarehouseItems
        {
            get
            {
                IEnumerable<Remain> filteredRemains;
                if (_store != allStore)
                {
                    filteredRemains = _database.FilteredRemains.Where(x => x.Store == _store);
                }
                else
                {
                    filteredRemains = _database.FilteredRemains;
                }

                if (!SelectionNotNull)
                {
                    filteredRemains = filteredRemains.Where(x => x.MarkedCount != 0 || x.UnmarkedCount != 0);
                }

                // Grouping uses DressModelGroupComparer, so remains of models that share a
                // template, or that match on all descriptive attributes, become one row.
                var result = (!IsGroupByModel) ?
                    filteredRemains.Select(x => new WarehouseItemDataModel(this, new List<Remain> { x }, _database, GetGtinForModel, AddOneMore, WarehouseWasChanged))
                : filteredRemains.GroupBy(x => x.DressModel, x => x, new DressModelGroupComparer())
                    .Select(x => new WarehouseItemDataModel(this, x, _database, GetGtinForModel, AddOneMore, WarehouseWasChanged));

                // Selected is saved before the collection is refilled, because the view may clear
                // its selection while the items are replaced.
                var selected = Selected;

                _warehouseItems.ReplaceRange(result);

                // Assigning the same reference hits the setter's equality check and returns early.
                // This stops the setter from raising WarehouseItems again, so the explicit
                // notification below is what tells the view.
                Selected = selected;
                RaisePropertyChanged(() => Selected);

                return _warehouseItems;
            }
        }

        /// <summary>
        /// Модель с данными отличающимися от модели в которой содержится фокус, 
        /// при этом Selected и Current могут ссылаться на одну и туже модель
        /// </summary>
        private WarehouseItemDataModel _selected;

        /// <summary>
        /// Changing this raises WarehouseItems, so the list is rebuilt from the database on every
        /// selection change, along with the command and CanExec notifications.
        /// </summary>
        public WarehouseItemDataModel Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected == value)
                {
                    return;
                }
                _selected = value;
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("WarehouseItems");
                RaisePropertyChanged("AddCommand");
                RaisePropertyChanged("MarkingCommand");
                RaisePropertyChanged("MarkingRestCommand");
                RaisePropertyChanged("Selected");

                RaiseCanExec();
            }
        }

        private WarehouseItemDataModel _current;
        /// <summary>
        /// Модель с данными в которой содержится фокус при выборе
        /// </summary>
        public WarehouseItemDataModel Current
        {
            get
            {
                return _current;
            }
            // Unlike Selected, this does not rebuild the list; it only refreshes the flags that
            // depend on the focused row.
            set
            {
                if (_current == value)
                {
                    return;
                }
                _current = value;
                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("CanExecSale");
                RaisePropertyChanged("Current");

                RaiseCanExec();
            }
        }

        /// <summary>
        /// A plain bindable flag; this class only stores it and raises its change.
        /// </summary>
        private bool _canDeleteSelectedModel;

        public bool CanDeleteSelectedModel
        {
            get { return _canDeleteSelectedModel; }
            set
            {
                if (_canDeleteSelectedModel == value)
                {
                    return;
                }
                _canDeleteSelectedModel = value;
                RaisePropertyChanged("CanDeleteSelectedModel");
            }
        }

        public bool IsSelection
        {
            get
            {
                return SelectedRows != null && SelectedRows.Count > 0;
            }
        }

        /// <summary>
        /// Warning texts for TryGetKizListForDoc: one for selections whose KIZ codes lie in more
        /// than one store, one for selections with no KIZ codes to sell.
        /// </summary>
        private readonly string mustOneStore = "Должно быть единое расположение выбранных позиций";
        private readonly string absentKiz = "У выбранных позиций отсутствуют КИЗ для продажи";

        /// <summary>
        /// Passed to every row as a callback. It acts only for a model with no GTIN, opens the
        /// online GTIN processing dialog for that one model, then rebuilds the list.
        /// </summary>
        public void GetGtinForModel(DressModel dressModel)
        {
            if (dressModel != null)
            {
                if (dressModel.GTIN == null)
                {
                    GetInstance<ProcessGtinOnlineViewModel>().ShowDialog(new[] { dressModel });
                    WarehouseWasChanged();
                }
            }
        }

        /// <summary>
        /// Passed to every row as a callback for adding more items of a model. It reuses the
        /// model's template or a matching one; otherwise, after the user confirms, it builds and
        /// registers a new template, then lets the user pick specific items from it.
        /// </summary>
        private void AddOneMore(DressModel dressModel)
        {
            var template = GetTemplateForModel(dressModel);

            if (template == null)
            {
                var mess = String.Format("Для модели [{0}] с текущими характеристиками не найден существующий шаблон и будет создан новый.", dressModel.ModelName);
                if (_messageService.ShowOKCancelQuestion(mess))
                {
                    // Each directory value is looked up by name ignoring case, and is created and
                    // added to its database collection when missing.
                    template = new DressModelTemplate
                    {
                        // общие для всех кто ниже
                        ModelName = dressModel.ModelName,
                        Country = FindOrCreate(_database.Countries, dressModel.Country),
                        Manufacturer = FindOrCreate(_database.Manufacturers, dressModel.Manufacturer),
                        BrandName = FindOrCreate(_database.Brands, dressModel.BrandName),
                        Declaration = FindOrCreate(_database.Declarations, dressModel.Declaration),
                        LabelName = FindOrCreate(_database.LabelNames, dressModel.LabelName),
                        MainFur = FindOrCreate(_database.FurTypes, dressModel.MainFur),
                        CollarType = FindOrCreate(_database.CollarTypes, dressModel.CollarType),
                        SleeveType = FindOrCreate(_database.SleeveTypes, dressModel.SleeveType),
                        HasHood = dressModel.HasHood,
                        FullName = dressModel.FullName,
                        Sex = dressModel.Sex
                    };

                    var hs = _database.FurTypes;
                    var otherFurs = new List<FurType>();

                    // Only extra furs whose names already exist among the fur types are copied;
                    // unknown names are left out of the template.
                    foreach (var otherFur in dressModel.OtherFurs)
                    {
                        FurType fur = hs.FirstOrDefault(x => x.Name.EqualsIgnoreCase(otherFur.Name));
                        if (fur != null)
                        {
                            otherFurs.Add(fur);
                        }
                    }
                    template.OtherFurs = otherFurs;

                    template.Images.Add(new Image { FileName = dressModel.ImageName });

                    // Links the country to the manufacturer and the manufacturer to the brand when
                    // not yet linked, so the template's directory chain is consistent.
                    if (!template.Country.Manufacturers.Contains(template.Manufacturer))
                    {
                        template.Country.Manufacturers.Add(template.Manufacturer);
                    }

                    if (!template.Manufacturer.BrandNames.Contains(template.BrandName))
                    {
                        template.Manufacturer.BrandNames.Add(template.BrandName);
                    }

                    _database.DressModelTemplates.Add(template);
                }
            }
            // When the user cancels the new-template question, template stays null and nothing is
            // added.
            if (template != null)
            {
                // When grouped by model, null is passed instead of the clicked model.
                var addedModels = GetInstance<GetSpecificModelFromTemplateViewModel>().ShowDialog(ViewCore, template, IsGroupByModel ? null : dressModel);
                AddDataModels(addedModels);
                WarehouseWasChanged();
            }
        }

        /// <summary>
        /// Finds a collection entry whose name matches item.Name ignoring case, or creates one with
        /// that name and adds it to the collection, so repeated calls with the same name return the
        /// same entry.
        /// </summary>
        private T FindOrCreate<T>(ICollection<T> collection, FixedItem item) where T : IDirectoryItemBase, new()
        {
            T result = collection.FirstOrDefault(x => x.Name.EqualsIgnoreCase(item.Name));

            if (result == null)
            {
                result = new T { Name = item.Name };
                collection.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Returns the model's own template when it has one. Otherwise it searches templates with
        /// the same model name (ignoring case) for one that matches on every directory attribute,
        /// sex and hood.
        /// </summary>
        private DressModelTemplate GetTemplateForModel(DressModel dressModel)
        {
            var y = dressModel;
            if (y.DressModelTemplate != null)
            {
                return y.DressModelTemplate;
            }
            var templates = _database.DressModelTemplates.Where(item => item.ModelName.EqualsIgnoreCase(y.ModelName));

            return templates.FirstOrDefault(item => item.ModelName.EqualsIgnoreCase(dressModel.ModelName)
                     && DirectoryItemEquals(item.LabelName, y.LabelName)
                     && DirectoryItemEquals(item.Country, y.Country)
                     && DirectoryItemEquals(item.Manufacturer, y.Manufacturer)
                     && DirectoryItemEquals(item.BrandName, y.BrandName)
                     && DirectoryItemEquals(item.MainFur, y.MainFur)
                     && item.Sex == y.Sex
                     && DirectoryItemEquals(item.Declaration, y.Declaration) && DirectoryItemEquals(item.SleeveType, y.SleeveType)
                     && DirectoryItemEquals(item.CollarType, y.CollarType) && item.HasHood.Equals(y.HasHood)
             );
        }

        /// <summary>
        /// Compares directory values with null treated like an empty name: null against a value
        /// named "" is equal, and null against a named value is not. Two nulls reach the third
        /// check and compare unequal. GS1 items compare by GS1Value, other items by name ignoring
        /// case.
        /// </summary>
        private bool DirectoryItemEquals(IDirectoryItemBase x, IDirectoryItemBase y)
        {
            if (x != null && y == null)
            {
                return string.IsNullOrEmpty(x.Name);
            }
            if (y != null && x == null)
            {
                return string.IsNullOrEmpty(y.Name);
            }
            if (x == null || y == null)
            {
                return false;
            }

            if (x is IDirectoryItemBaseGS1 && y is IDirectoryItemBaseGS1)
            {
                return ((IDirectoryItemBaseGS1)x).GS1Value == ((IDirectoryItemBaseGS1)y).GS1Value;
            }

            return x.Name.EqualsIgnoreCase(y.Name);
        }

        /// <summary>
        /// Turns dialog results into database models and stock. Each entry is matched by GTIN
        /// first, or else found or created from template, colour, size and painted flag. Its count
        /// is then added to remains in the current store. Changes are saved once after the loop.
        /// </summary>
        private void AddDataModels(IList<DressModelDataModel> dataModels)
        {
            if (dataModels != null)
            {
                var needProcessDressModels = new List<DressModel>();
                foreach (var dressModelDataModel in dataModels)
                {
                    DressModel model = null;
                    if (!String.IsNullOrEmpty(dressModelDataModel.Gtin))
                    {
                        model = _database.DatabaseManagerFactory.DressModelManager.GetModelByGtin(dressModelDataModel.Gtin);
                    }

                    // canInit is set only by GetOrCreateModel, so models found by GTIN never get
                    // their price or name overwritten here.
                    var canInit = false;
                    if (model == null)
                    {
                        model = _database.DatabaseManagerFactory.DressModelManager.GetOrCreateModel(dressModelDataModel.DressModelTemplate, dressModelDataModel.Color,
                                                                                                    dressModelDataModel.Size,
                                                                                                    dressModelDataModel.Painted, out canInit);
                    }
                    if (canInit && dressModelDataModel.IsNewModel)
                    {
                        model.Price = dressModelDataModel.Price;
                        model.AdditionalCode = dressModelDataModel.AdditionalCode;
                        model.DiscountPrice = dressModelDataModel.DiscountPrice;
                        model.FullName = dressModelDataModel.ModelFullName;
                    }

                    // Models still without a GTIN are collected for one online GTIN request after
                    // saving, which runs only when GS1AutoExchange is on.
                    if (model.GTIN == null)
                    {
                        needProcessDressModels.Add(model);
                    }

                    // A hidden model is made visible again, and its row, found by reading
                    // WarehouseItems and so rebuilding the list, becomes Selected.
                    if (model?.IsHide ?? false)
                    {
                        _messageService.ShowWarning("Модель [" + model.FullName + "] была скрыта и будет восстановлена для отображения.");
                        _database.DatabaseManagerFactory.DressModelManager.RecoverDressModel(model);
                        var firstOrDefault = WarehouseItems.FirstOrDefault(x => x.Model == model);
                        if (firstOrDefault != null)
                        {
                            Selected = firstOrDefault;
                            RaisePropertyChanged(() => Selected);
                        }
                    }

                    // Remains go to the chosen store; the allStore sentinel maps to null, which
                    // means no store.
                    _database.DatabaseManagerFactory.RemainsManager.AddToRemains(model, dressModelDataModel.CountInWarehouse, _store == allStore ? null : _store, null);
                }

                _database.SaveChanges();
                if (needProcessDressModels.Any() && ConfigBase<KIZSettings>.Instance.GS1AutoExchange)
                {
                    GetInstance<ProcessGtinOnlineViewModel>().ShowDialog(needProcessDressModels, false);
                }

            }
        }

        /// <summary>
        /// The single refresh path: raising this change makes the bindings re-read the
        /// WarehouseItems getter, which rebuilds all rows from the database.
        /// </summary>
        private void WarehouseWasChanged()
        {
            RaisePropertyChanged(() => WarehouseItems);
        }

        private void DoMarking()
        {
        }

        /// <summary>
        /// Asks for confirmation, worded by the case: a GTIN is present, stock remains (with the
        /// total count), or neither. For example, remains of 3 marked plus 1 unmarked and 0 plus 2
        /// give "6". It then removes each remain's dress model.
        /// </summary>
        private void DeleteItem(WarehouseItemDataModel item)
        {
            if (item != null)
            {
                if (!String.IsNullOrEmpty(item.FirstRemains.GTIN))
                {
                    if (!ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "У изделия указан GTIN! Продолжить удаление изделия?"))
                    {
                        return;
                    }
                }
                else
                {
                    var count = item.Remains.Sum(x => x.MarkedCount + x.UnmarkedCount);
                    if (count > 0)
                    {
                        if (!ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore,
                            "У изделия имеются остатки: " + count + " шуб. Продолжить удаление изделия?")) return;
                    }
                    else if (!ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "Удалить изделие?")) return;
                }

                try
                {
                    // Iterates over a copy, since removing models can change the item's Remains.
                    // An exception stops the loop, is shown to the user, and the list is still
                    // refreshed.
                    foreach (var remain in item.Remains.ToArray())
                    {
                        _database.DatabaseManagerFactory.DressModelManager.RemoveDressModel(remain.DressModel);
                    }
                }
                catch (Exception exc)
                {
                    ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, "Ошибка удаления: " + exc.Message);
                }

                RaisePropertyChanged(() => WarehouseItems);
            }
        }

        /// <summary>
        /// Recovers the dress model of every remain in the row without asking, then rebuilds the
        /// list.
        /// </summary>
        private void RecoverItem(WarehouseItemDataModel item)
        {
            if (item != null)
            {
                foreach (var remain in item.Remains.ToArray())
                {
                    _database.DatabaseManagerFactory.DressModelManager.RecoverDressModel(remain.DressModel);
                }
                RaisePropertyChanged(() => WarehouseItems);
            }
        }


        /// <summary>
        /// In grouped mode a row with an unlocked template opens the template editor. Otherwise the
        /// item view dialog opens, with WarehouseWasChanged passed for both of its callbacks.
        /// </summary>
        private void SelectItem(WarehouseItemDataModel item)
        {
            if (item != null)
            {
                var viewModel = GetInstance<WarehouseItemViewViewModel>();
                if (IsGroupByModel && item.Model?.DressModelTemplate != null && !item.Model.DressModelTemplate.IsLocked)
                {
                    ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(base.View, item.Model.DressModelTemplate);
                    WarehouseWasChanged();
                }
                else
                {
                    viewModel.ShowDialog(ViewCore, item, WarehouseWasChanged, WarehouseWasChanged);
                }
            }
        }


        /// <summary>
        /// The label count for rows without KIZ codes during one print run: -1 means not asked yet,
        /// 0 means print none for them.
        /// </summary>
        private int _labelCount = -1;

        /// <summary>
        /// Resetting to -1 makes the quantity question appear at most once per run. For example,
        /// three rows where the first has 2 KIZ codes and the others have none, with the answer 5,
        /// give 2 + 5 + 5 = 12 labels.
        /// </summary>
        private void PrintLabelRangeItem()
        {
            _labelCount = -1;
            var print = new List<IPrintLabelData>();
            if (SelectedRows != null && SelectedRows.Count > 0)
            {
                foreach (var selectedRow in SelectedRows)
                {
                    AddPrintableItem(print, selectedRow);
                }
            }
            else
            {
                AddPrintableItem(print, GetCurrent());
            }
            if (print.Count > 0)
            {
                PrintLabelHelper.PrintAllLabels(null, print);
            }
        }

        /// <summary>
        /// Adds one KIZ label per KIZ code in the row's remains. When the row has none, it adds the
        /// row itself as a label, repeated the chosen number of times.
        /// </summary>
        private void AddPrintableItem(List<IPrintLabelData> print, WarehouseItemDataModel s)
        {
            if (s == null)
            {
                return;
            }
            var list = new List<KIZEntity>();
            foreach (var remainsDataModel in s.Remains)
            {
                var kizs = remainsDataModel?.Remain?.KIZes;
                if (kizs != null && kizs.Count > 0)
                {
                    list.AddRange(kizs);
                }
            }
            if (list.Count > 0)
            {
                var enumerable = list.Select(k => new KizLabelData(k));
                print.AddRange(enumerable);
            }
            else
            {
                if (_labelCount == -1)
                {
                    var requestQuantity = ViewModelLocator.Instance.GetInstance<RequestQuantityViewModel>();
                    var result = requestQuantity.ShowDialog(ViewCore, "Количество этикеток",
                                    "У некоторых моделей нет КИЗ. Какое количество этикеток для них напечатать?", "Принять", "Отменить");
                    // Anything other than true, such as a cancelled or closed dialog, sets the
                    // count to 0, so rows without KIZ codes get no labels for the rest of this
                    // run.
                    if (result == true)
                    {
                        _labelCount = requestQuantity.ResultRequest;
                    }
                    else
                    {
                        _labelCount = 0;
                    }
                }

                if (_labelCount > 0)
                {
                    for (int i = 0; i < _labelCount; i++)
                    {
                        print.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// With no multi-selection it deletes the single current item. Otherwise it deletes each
        /// deletable row and reports the names of the rest in one warning.
        /// </summary>
        private void DeleteRange()
        {
            var myList = SelectedRows.ToList();
            if (myList.Count == 0)
            {
                DeleteCurrent();
            }
            else
            {
                // Names are joined with "; " and the warning is skipped when the string stays
                // empty.
                string notExec = string.Empty;
                foreach (var model in myList)
                {
                    if (CanDelete(model))
                    {
                        DeleteItem(model);
                    }
                    else
                    {
                        notExec += model.ModelName + "; ";
                    }
                }
                NotifyNotExecuted("Эти модели были удалены ранее: ", notExec);
            }
            RaiseCanExec();
        }

        /// <summary>
        /// Mirrors DeleteRange: with no multi-selection it recovers the current item; otherwise it
        /// recovers each recoverable row and lists the others in a warning.
        /// </summary>
        private void RecoverRange()
        {
            var myList = SelectedRows.ToList();

            if (myList.Count == 0)
            {
                RecoveryCurrent();
            }
            else
            {
                string notExec = string.Empty;
                foreach (var model in myList)
                {
                    if (CanRecover(model))
                    {
                        RecoverItem(model);
                    }
                    else
                    {
                        notExec += model.ModelName + "; ";
                    }
                }
                NotifyNotExecuted("Эти модели не были удаленными: ", notExec);
            }
            RaiseCanExec();
        }


        /// <summary>
        /// A warning is added only when at least one model was skipped.
        /// </summary>
        private void NotifyNotExecuted(string header, string notExecuted)
        {
            if (!string.IsNullOrEmpty(notExecuted))
            {
                _notifyService.AddNotify(header, notExecuted, NotifyLevel.Warning);
            }
        }

        /// <summary>
        /// CanDelete and CanRecover treat a null item as not allowed, so a missing current item
        /// does nothing.
        /// </summary>
        private bool CanDelete(WarehouseItemDataModel item)
        {
            return item != null && item.CanDelete;
        }

        private bool CanRecover(WarehouseItemDataModel item)
        {
            return item != null && item.CanRecover;
        }

        private void _licenseService_Changed(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => ShowAsFullLicense);
        }

        /// <summary>
        /// Sends the selected KIZ codes to the moves document view as a wholesale list; the store
        /// found by the check is not passed on.
        /// </summary>
        private void WholesaleRange()
        {
            DB.Store store;
            List<KIZEntity> kizList;
            if (TryGetKizListForDoc(out store, out kizList, "Продажа оптом"))
            {
                var documentView = ViewModelLocator.Instance.GetInstance<MovesDocumentViewModel>();
                documentView.ShowAsMain(kizList);
            }
        }

        /// <summary>
        /// Opens a new retail sale document in the single store shared by the selected KIZ codes.
        /// </summary>
        private void RetailRange()
        {
            DB.Store store;
            List<KIZEntity> kizList;
            if (TryGetKizListForDoc(out store, out kizList, "Продажа в розницу"))
            {
                var documentView = ViewModelLocator.Instance.GetInstance<SalesMainViewModel>();
                documentView.NewDocumentAt(store, kizList);
            }
        }

        /// <summary>
        /// Opens a new move-to-store document for the selected KIZ codes and their shared store.
        /// </summary>
        private void MoveToStoreRange()
        {
            DB.Store store;
            List<KIZEntity> kizList;
            if (TryGetKizListForDoc(out store, out kizList, "Перемещение в магазин"))
            {
                var documentView = ViewModelLocator.Instance.GetInstance<LeftMenuMainViewModel>();
                documentView.NewDocumentAt(store, kizList);
            }
        }

        /// <summary>
        /// Succeeds only when the selection yields at least one KIZ code and all codes have the
        /// same owner store, returned in store. On failure it posts a warning under msgHeader and
        /// returns false.
        /// </summary>
        private bool TryGetKizListForDoc(out DB.Store store, out List<KIZEntity> kizList, string msgHeader = "")
        {
            store = null;
            kizList = GetSelectedKizList();
            if (kizList.Count > 0)
            {
                var stores = kizList.Select(k => k.Owner.Store);
                store = stores.FirstOrDefault();
                // Distinct runs on the owners' store references. For example, codes from stores A,
                // A and B give 2 and are rejected; codes whose owners have no store give one null
                // store and pass.
                if (stores.Distinct().Count() > 1)
                {
                    _notifyService.AddNotify(msgHeader, this.mustOneStore, NotifyLevel.Warning);
                    return false;
                }
                return true;
            }
            _notifyService.AddNotify(msgHeader, this.absentKiz, NotifyLevel.Warning);
            return false;
        }

        /// <summary>
        /// Uses the multi-selected rows, or the single current item when none are selected, and
        /// collects the sellable KIZ codes of each.
        /// </summary>
        private List<KIZEntity> GetSelectedKizList()
        {
            var myList = SelectedRows.ToList();
            var kizList = new List<KIZEntity>();

            if (myList.Count == 0)
            {
                var currentItem = GetCurrent();
                FillKizList(kizList, currentItem);
            }
            else
            {
                foreach (var item in myList)
                {
                    FillKizList(kizList, item);
                }
            }
            return kizList;
        }

        private void FillKizList(List<KIZEntity> kizList, WarehouseItemDataModel row)
        {
            foreach (var remain in row.Remains)
            {
                if (remain.Remain != null)
                {
                    // Which codes count as sellable is decided by the KIZ manager for each remain;
                    // remains without a Remain record are skipped.
                    kizList.AddRange(this._kizManager.KIZListForSale(remain.Remain));
                }
            }
        }

        public void Print()
        {
            ViewCore.Print();
        }

        /// <summary>
        /// Groups remains by model for the grouped view. Two models with templates are equal only
        /// when they share the same template instance. Otherwise every descriptive attribute must
        /// match, with model names compared ignoring case and other furs compared as sets in both
        /// directions.
        /// </summary>
        public class DressModelGroupComparer : IEqualityComparer<DressModel>
        {
            public bool Equals(DressModel x, DressModel y)
            {
                if (x.DressModelTemplate != null && y.DressModelTemplate != null)
                {
                    return (x.DressModelTemplate == y.DressModelTemplate);
                }
                else
                {
                    return (
                        x.ModelName.EqualsIgnoreCase(y.ModelName)
                        && x.LabelName.Equals(y.LabelName) 
                        && x.Country.Equals(y.Country)
                        && x.Manufacturer.Equals(y.Manufacturer)
                        && x.BrandName.Equals(y.BrandName)
                        && x.MainFur.Equals(y.MainFur)
                        && x.OtherFurs.All(fur => y.OtherFurs.Contains(fur)) && y.OtherFurs.All(fur => x.OtherFurs.Contains(fur))
                        && x.Sex == y.Sex
                        && x.Declaration.Equals(y.Declaration) && x.SleeveType.Equals(y.SleeveType)
                        && x.CollarType.Equals(y.CollarType) && x.HasHood.Equals(y.HasHood)
                    );
                }
            }

            public int GetHashCode(DressModel obj)
            {
                // Hash uses only the model name, ignoring case, so models that Equals treats as
                // one group always hash alike.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ModelName);
            }
        }
    }
}
