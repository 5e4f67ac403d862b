/*
 * Backs the KIZ list window by loading KIZ entities through the database manager factory,
 * narrowing them by a display filter and a storage location, and exposing the result as KIZes for
 * the grid. The constructor wires the commands, fills the filter and location lists, then builds
 * the first selection, and those steps must run in that order. Grid selection arrives through
 * SelectedRows, Selected and Current, and each change re-raises the CanExec family so the view can
 * enable or disable actions. Delete, recover and detach act on the selected rows or, with none
 * selected, on the single current row. Sale commands pass the chosen KIZ to document view models
 * after a same-store check.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Waf.Applications;
    using System.Waf.Applications.Services;

    using Alnotor.Core;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Moves;
    using Alnotor.RFID.KIZ.DB.Sales;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;

    using GalaSoft.MvvmLight.Command;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using System.Collections.Specialized;


    /// <summary>
    /// Окно отображения списка КИЗ
    /// </summary>
    public class KIZListViewModel : ViewModel<IKIZList>
    {
        /// <summary>
        /// Фабрика Менеджеров БД
        /// </summary>
        private readonly IDatabaseManagerFactory _database;

        /// <summary>
        /// Сервис обмена с ГИС МТ
        /// </summary>
        private readonly IMarkingExchangeService _markingExchangeService;

        /// <summary>
        /// Сервис оповещений
        /// </summary>
        private readonly INotificationService _notifyService;

        /// <summary>
        /// Менеджер обработки КИЗ
        /// </summary>
        private readonly IKIZManager _kizManager;

        /// <summary>
        /// All services are stored before any list is built, because UpdateStoreList and
        /// UpdateKizList read _database straight away.
        /// </summary>
        public KIZListViewModel(IKIZList view, IDatabaseManagerFactory database, INotificationService notifyService, IMarkingExchangeService markingExchangeService, IKIZManager kizManager)
            : base(view)
        {
            this._database = database;
            _notifyService = notifyService;
            this._markingExchangeService = markingExchangeService;
            _kizManager = kizManager;
            // Single-item commands (Delete, Recover, Detach) take the KIZ as a command parameter
            // from the view. The Range commands take no parameter and read SelectedRows or the
            // current row instead.
            AddCommand = new RelayCommand(Add);
            AddRangeCommand = new RelayCommand(AddRange);
            DeleteCommand = new RelayCommand<KIZEntity>(Delete);
            RecoverCommand = new RelayCommand<KIZEntity>(Recover);
            DetachCommand = new RelayCommand<KIZEntity>(Detach);
            DeleteRangeCommand = new RelayCommand(DeleteSelectedRange);
            RecoverRangeCommand = new RelayCommand(RecoverSelectedRange);
            DetachRangeCommand = new RelayCommand(DetachSelectedRange);
            RetailRangeCommand = new RelayCommand(RetailRange);
            WholeSaleRangeCommand = new RelayCommand(WholesaleRange);
            LoadCommand = new RelayCommand(OnLoad);
            CloseCommand = new RelayCommand(OnClose);
            SyncKIZesWithGISMCommand = new RelayCommand(SyncKIZesWithGISM);
            // The test command only opens the dress model dialog, owned by this window's view.
            TestMarking = new RelayCommand(() => {
                ViewModelLocator.Instance.GetInstance<DressModelViewViewModel>().ShowDialog(ViewCore);
            });
            // The handler is attached to the initial collection, so adding or removing rows
            // refreshes IsSelection, CanExecSale and the CanExec properties without replacing the
            // collection.
            SelectedRows = new ExtendedObservableCollection<KIZEntity>();
            SelectedRows.CollectionChanged += SelectedRows_CollectionChanged;
            // Order matters here. UpdateKizFilters sets _selectedKizFilter and UpdateStoreList
            // sets _selectedStorageLocation, and UpdateKizList reads both, so the two lists must
            // be filled before the first query.
            KizFilters = new List<TypeShowKiz>();
            UpdateKizFilters();
            StorageLocationList = new List<StorageLocation>();
            UpdateStoreList();
            UpdateKizList();
        }

        /// <summary>
        /// Runs on every add, remove or reset of SelectedRows, so any change to the multi-selection
        /// re-evaluates every availability flag bound in the view.
        /// </summary>
        void SelectedRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("IsSelection");
            RaisePropertyChanged("CanExecSale");
            RaiseCanExec();
        }

        /// <summary>
        /// Поменять состояние доступности возможных элементов
        /// </summary>
        private void RaiseCanExec()
        {
            // The property names come from the readonly string fields declared near the end of the
            // class, so renaming a CanExec property also means updating those strings.
            RaisePropertyChanged(CanExecPropertyName);
            RaisePropertyChanged(CanExecDeletePropertyName);
            RaisePropertyChanged(CanExecRecoverPropertyName);
            RaisePropertyChanged(CanExecDetachPropertyName);
        }

        /// <summary>
        /// Warning texts used by TryGetKizListForDoc: the first when the chosen KIZ span more than
        /// one store, the second when nothing is left after the sale filter.
        /// </summary>
        private string _mustOneStore = "Должно быть единое расположение выбранных позиций";
        private string _absentRemain = "У выбранных позиций отсутствуют остатки";

        #region Команды

        /// <summary>
        /// Each command property has a private setter that is only assigned in the constructor. The
        /// equality check skips the change notification when the same instance is set again.
        /// </summary>
        private ICommand _addRangeCommand;
        public ICommand AddRangeCommand
        {
            get { return _addRangeCommand; }
            private set
            {
                if (_addRangeCommand == value)
                    return;
                _addRangeCommand = value;
                RaisePropertyChanged("AddRangeCommand");
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get { return _addCommand; }
            private set
            {
                if (_addCommand == value)
                    return;
                _addCommand = value;
                RaisePropertyChanged("AddCommand");
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            private set
            {
                if (_deleteCommand == value)
                    return;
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
                    return;
                _recoverCommand = value;
                RaisePropertyChanged("RecoverCommand");
            }
        }

        private ICommand _detachCommand;
        public ICommand DetachCommand
        {
            get { return _detachCommand; }
            private set
            {
                if (_detachCommand == value)
                    return;
                _detachCommand = value;
                RaisePropertyChanged("DetachCommand");
            }
        }

        private ICommand _deleteRangeCommand;
        public ICommand DeleteRangeCommand
        {
            get { return _deleteRangeCommand; }
            private set
            {
                if (_deleteRangeCommand == value)
                    return;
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
                    return;
                _recoverRangeCommand = value;
                RaisePropertyChanged("RecoverRangeCommand");
            }
        }

        private ICommand _detachRangeCommand;
        public ICommand DetachRangeCommand
        {
            get { return _detachRangeCommand; }
            private set
            {
                if (_detachRangeCommand == value)
                    return;
                _detachRangeCommand = value;
                RaisePropertyChanged("DetachRangeCommand");
            }
        }

        private ICommand _retailRangeCommand;
        public ICommand RetailRangeCommand
        {
            get { return _retailRangeCommand; }
            private set
            {
                if (_retailRangeCommand == value)
                    return;
                _retailRangeCommand = value;
                RaisePropertyChanged("RetailRangeCommand");
            }
        }

        private ICommand _wholeSaleRangeCommand;
        public ICommand WholeSaleRangeCommand
        {
            get { return _wholeSaleRangeCommand; }
            private set
            {
                if (_wholeSaleRangeCommand == value)
                    return;
                _wholeSaleRangeCommand = value;
                RaisePropertyChanged("WholeSaleRangeCommand");
            }
        }

        private ICommand _loadCommand;
        public ICommand LoadCommand
        {
            get { return _loadCommand; }
            private set
            {
                if (_loadCommand == value)
                    return;
                _loadCommand = value;
                RaisePropertyChanged("LoadCommand");
            }
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            private set
            {
                if (_closeCommand == value)
                    return;
                _closeCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        /// <summary>
        /// Bound to a button that starts KIZ synchronization through the marking exchange service;
        /// this view model does not refresh the list afterwards.
        /// </summary>
        private ICommand _syncKIZesWithGISMCommand;
        public ICommand SyncKIZesWithGISMCommand
        {
            get { return _syncKIZesWithGISMCommand; }
            private set
            {
                if (_syncKIZesWithGISMCommand == value)
                    return;
                _syncKIZesWithGISMCommand = value;
                RaisePropertyChanged("SyncKIZesWithGISMCommand");
            }
        }

        private ICommand _testMarking;
        public ICommand TestMarking
        {
            get { return _testMarking; }
            private set
            {
                if (_testMarking == value)
                    return;
                _testMarking = value;
                RaisePropertyChanged("TestMarking");
            }
        }

        #endregion

        /// <summary>
        /// Search text is only stored and announced here, and UpdateKizList does not use it when
        /// building KIZes.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Текст для поиска
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Ordinal comparison treats strings that differ only in case or culture as
                // different, so each such edit still raises a notification.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Выполнить синхронизацию КИЗов с ГИС МТ
        /// </summary>
        private void SyncKIZesWithGISM()
        {
            // Runs synchronously on the calling thread. Any exception from the service reaches the
            // command invoker unhandled.
            _markingExchangeService.KIZesSynchronization();
        }

        /// <summary>
        /// Признак доступа к функциям отвязки и восстановления КИЗ
        /// </summary>
        public bool IsAdmin { get { return ConfigBase<KIZSettings>.Instance.AdminMode; } }
        /// <summary>
        /// Есть ли выделенные строки в таблице
        /// </summary>
        public bool IsSelection
        {
            // The null check guards the window between construction steps; after the constructor
            // SelectedRows is always set.
            get { return SelectedRows != null && SelectedRows.Count > 0; }
        }

        /// <summary>
        /// Holds either a deferred Where query over FilteredKIZList or a ready list. A deferred
        /// query is evaluated again each time the grid enumerates it.
        /// </summary>
        private IEnumerable<KIZEntity> _kizes;
        /// <summary>
        /// Коллекция строк грида
        /// </summary>
        public IEnumerable<KIZEntity> KIZes
        {
            get { return _kizes; }
            private set
            {
                if (_kizes == value)
                    return;
                _kizes = value;
                RaisePropertyChanged("KIZes");
            }
        }

        /// <summary>
        /// Filled once with every value of the TypeShowKiz enum in declaration order, so the first
        /// declared value is the default filter.
        /// </summary>
        private List<TypeShowKiz> _kizFilters;
        /// <summary>
        /// Список фильтров для отображения КИЗов в таблице
        /// </summary>
        public List<TypeShowKiz> KizFilters
        {
            get { return _kizFilters; }
            private set
            {
                if (_kizFilters == value)
                    return;
                _kizFilters = value;
                RaisePropertyChanged("KizFilters");
            }
        }

        /// <summary>
        /// The first two entries are placeholder locations created by UpdateStoreList, followed by
        /// one entry per database store.
        /// </summary>
        private List<StorageLocation> _storageLocationList;
        /// <summary>
        /// Список расположений для отображения КИЗов в таблице
        /// </summary>
        public List<StorageLocation> StorageLocationList
        {
            get { return _storageLocationList; }
            private set
            {
                if (_storageLocationList == value)
                    return;
                _storageLocationList = value;
                RaisePropertyChanged("StorageLocationList");
            }
        }

        private TypeShowKiz _selectedKizFilter;
        /// <summary>
        /// Текущий фильтр для отображения КИЗов
        /// </summary>
        public TypeShowKiz SelectedKizFilter
        {
            // Setting the filter first announces CanChooseStore so the location picker can enable
            // or disable itself before the list is rebuilt.
            get { return _selectedKizFilter; }
            set
            {
                if (_selectedKizFilter == value)
                    return;
                _selectedKizFilter = value;
                RaisePropertyChanged("CanChooseStore");
                RaisePropertyChanged("SelectedKizFilter");
                // Filters without a store choice (anything other than AtStore, Exist or Out) reset
                // the location to the first placeholder entry. The field is written directly so
                // that UpdateKizList runs only once, at the end of this setter.
                if (!CanChooseStore)
                {
                    _selectedStorageLocation = StorageLocationList[0];
                    RaisePropertyChanged(() => SelectedStorageLocation);
                }
                // The list is rebuilt on every real filter change; setting the same value returns
                // early and does no query.
                UpdateKizList();
            }
        }

        private StorageLocation _selectedStorageLocation;
        /// <summary>
        /// Текущее расположение для отображения КИЗов
        /// </summary>
        public StorageLocation SelectedStorageLocation
        {
            get { return _selectedStorageLocation; }
            // Each new location triggers a full UpdateKizList with the current filter. The
            // location only affects AtStore, Exist and Out.
            set
            {
                if (_selectedStorageLocation == value)
                    return;
                _selectedStorageLocation = value;
                RaisePropertyChanged("SelectedStorageLocation");
                UpdateKizList();
            }
        }

        /// <summary>
        /// Restores the saved grid layout from the settings, then announces KIZes and IsAdmin so
        /// bindings made after construction pick up the list and admin mode before the view
        /// refreshes.
        /// </summary>
        private void OnLoad()
        {
            ViewCore.LoadView(Alnotor.Core.ConfigBase<KIZSettings>.Instance.KizListGridView);

            RaisePropertyChanged(() => KIZes);
            RaisePropertyChanged(() => IsAdmin);
            ViewCore.RefreshList();
        }

        /// <summary>
        /// Pairs with OnLoad by writing the current grid layout back into the settings and
        /// persisting them, so the next OnLoad restores it.
        /// </summary>
        private void OnClose()
        {
            Alnotor.Core.ConfigBase<KIZSettings>.Instance.KizListGridView = ViewCore.SaveView();
            Alnotor.Core.ConfigBase<KIZSettings>.Instance.Save();
        }        

        #region Methods

        #region AddKiz
        
        /// <summary>
        /// Adding KIZ happens in separate dialogs owned by this view. The list here is not rebuilt
        /// after they close.
        /// </summary>
        private void AddRange() 
        { 
            ViewModelLocator.Instance.AddKIZRange.ShowDialog(ViewCore); 
        }

        private void Add() { ViewModelLocator.Instance.GetInstance<AddKIZByOneViewModel>().ShowDialog(ViewCore); }

        #endregion

        #region Delete/Recover/Detach

        /// <summary>
        /// Copies the selection first, so the loop runs over a fixed snapshot even if Delete's list
        /// refresh changes SelectedRows. With no selection it falls back to the single current row.
        /// </summary>
        private void DeleteSelectedRange()
        {
            List<KIZEntity> list = SelectedRows.ToList();
            if ( list.Count == 0)
                DeleteCurrent();
            else
            {
                // Collects the sign numbers of KIZ that fail CanDelete as "SignNum; " pairs. For
                // example, two skipped KIZ give two semicolon-separated entries reported in a
                // single warning.
                string notExecuted = string.Empty;
                foreach (KIZEntity kiz in list)
                {
                    if (CanDelete(kiz))
                        Delete(kiz);
                    else
                        notExecuted += kiz.SignNum + "; ";
                }
                NotifyNotExecuted("Эти КИЗ были удалены ранее: ", notExecuted);
            }
            RaiseCanExec();
        }

        /// <summary>
        /// Same pattern as the delete range: a snapshot of the selection, or the current row when
        /// nothing is selected. KIZ without an owner or already hidden are reported instead of
        /// detached.
        /// </summary>
        private void DetachSelectedRange()
        {
            List<KIZEntity> list = SelectedRows.ToList();
            if (list.Count == 0)
                DetachCurrent();
            else
            {
                string notExecuted = string.Empty;
                foreach (KIZEntity kiz in list)
                {
                    if (CanDetach(kiz))
                        Detach(kiz);
                    else
                        notExecuted += kiz.SignNum + "; ";
                }
                NotifyNotExecuted("Эти КИЗ уже были свободными: ", notExecuted);
            }
            RaiseCanExec();
        }

        /// <summary>
        /// Only hidden KIZ are recovered. Visible ones are listed in the warning, and the
        /// availability flags are re-raised afterwards.
        /// </summary>
        private void RecoverSelectedRange()
        {
            List<KIZEntity> list = SelectedRows.ToList();
            if (list.Count == 0)
                RecoveryCurrent();
            else
            {
                string notExecuted = string.Empty;
                foreach (KIZEntity kiz in list)
                {
                    if (CanRecover(kiz))
                        Recover(kiz);
                    else
                        notExecuted += kiz.SignNum + "; ";
                }
                NotifyNotExecuted("Эти КИЗ не были удаленными: ", notExecuted);
            }
            RaiseCanExec();
        }

        /// <summary>
        /// Empty text means every item passed its check, so no notification is added.
        /// </summary>
        private void NotifyNotExecuted(string header, string notExecuted)
        {
            if (!string.IsNullOrEmpty(notExecuted))
            {
                this._notifyService.AddNotify(header, notExecuted, NotifyLevel.Warning);
            }
        }

        /// <summary>
        /// Deletes one KIZ through the database manager and rebuilds KIZes with the current filter.
        /// Any failure is shown to the user with the inner exception message appended and written
        /// to the application log, so a failing delete in a range loop does not stop the remaining
        /// items.
        /// </summary>
        private void Delete(KIZEntity obj)
        {
            try
            {
                _database.KIZManager.Delete(obj);
                UpdateKizList();
            }
            catch (Exception ex)
            {
                var er = "Ошибка удаления КИЗ! " + ex.Message + ex.InnerException?.Message;
                ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(ViewCore, er);
                SingletonBase<KIZApp>.Instance.Log.Write(er, ex);
            }
        }

        /// <summary>
        /// Calls the manager directly with no error handling and no list rebuild, so the grid shows
        /// the change only after a later refresh.
        /// </summary>
        private void Recover(KIZEntity obj)
        {
            _database.KIZManager.Recover(obj);
        }

        private void Detach(KIZEntity obj)
        {
            // The remainder is the sum of Shift over the owner's dress model remain movements that
            // refer to this KIZ. For example, movements of +1 and -1 give 0, and the detach is
            // refused. This line reads obj.Owner, which the range and current paths check through
            // CanDetach before calling.
            var remain = obj.Owner.DressModel.RemainMovements.Where(n => n.KIZ == obj).Sum(t => t.Shift);
            if (remain <= 0)
            {
                var er = "Невозможно отвязать товар с нулевым остатком. Возможно данный КИЗ уже продан.";
                ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(ViewCore, er);
                return;
            }

            // Unmarking goes through the marking manager. KIZes is then only re-announced and the
            // view refreshed, not requeried.
            this._database.MarkingManager.UnMarkItem(obj);

            RaisePropertyChanged(() => KIZes);
            ViewCore.RefreshList();
        }

        #endregion

        #region Moves/Sales

        /// <summary>
        /// Продажа оптом
        /// </summary>
        private void WholesaleRange()
        {
            // The store output is not used for wholesale; only the KIZ list goes to the moves
            // document.
            DB.Store store;
            List<KIZEntity> kizList;            
            if (TryGetKizListForDoc(out store, out kizList, "Продажа оптом"))
            {
                ViewModelLocator.Instance.GetInstance<MovesDocumentViewModel>().ShowAsMain(kizList);
            }
        }

        private void RetailRange()
        {
            DB.Store store;
            List<KIZEntity> kizList;
            if (TryGetKizListForDoc(out store, out kizList, "Продажа в розницу"))
            {
                // Retail needs the single common store found by TryGetKizListForDoc to open a new
                // sale document there.
                ViewModelLocator.Instance.GetInstance<SalesMainViewModel>().NewDocumentAt(store, kizList);
            }
        }

        /// <summary>
        /// Returns true only when the sale-filtered list is non-empty and all its KIZ share one
        /// owner store. For example, KIZ at stores A, A, B give two distinct stores, so a warning
        /// is shown and false returned. With an empty list the remains warning is shown instead.
        /// store stays null on the empty path and holds the first KIZ's store otherwise.
        /// </summary>
        private bool TryGetKizListForDoc(out DB.Store store, out List<KIZEntity> kizList, string msgHeader = "")
        {
            store = null;
            kizList = GetKizList();
            if (kizList.Count > 0)
            {
                // Reads Owner.Store for each KIZ, so every KIZ returned by KIZListForSale is
                // expected to have an owner.
                var listStore = kizList.Select(k => k.Owner.Store);
                store = listStore.FirstOrDefault();
                if (listStore.Distinct().Count() > 1)
                {
                    _notifyService.AddNotify(msgHeader, _mustOneStore, NotifyLevel.Warning);
                    return false;
                }
                else
                    return true;
            }
            _notifyService.AddNotify(msgHeader, _absentRemain, NotifyLevel.Warning);
            return false;
        }

        /// <summary>
        /// Uses the multi-selection when present, otherwise the current row if any. The result is
        /// then narrowed by _kizManager.KIZListForSale, so it can be shorter than the selection.
        /// </summary>
        private List<KIZEntity> GetKizList()
        {
            var kizList = new List<KIZEntity>();
            if (SelectedRows.Count == 0)
            {
                var current = GetCurrent();
                if (current != null)
                    kizList.Add(current);
            }
            else
                kizList = SelectedRows.ToList();

            return _kizManager.KIZListForSale(kizList).ToList();
        }
        #endregion

        #endregion

        #region CanExec

        /// <summary>
        /// Доступность операций
        /// </summary>
        public bool CanExec
        {
            // True in exactly two cases: one selected row, or no selected rows with a current row.
            // Two or more selected rows give false, which the CanExecX properties use to switch to
            // their selection path.
            get
            {
                KIZEntity __current = Current;
                ExtendedObservableCollection<KIZEntity> __selected = SelectedRows;
                if (__selected.Count == 1)
                    return true;
                else if (__current != null && __selected.Count == 0)
                    return true;
                return false;
            }
        }

        public bool CanExecDelete
        {
            get
            {
                // With a single target its delete rule is checked directly. With a multi-selection
                // the command stays enabled, and DeleteSelectedRange checks and reports each item.
                if (CanExec)
                    return CanDelete(GetCurrent());
                else
                    return IsSelection;
            }
        }

        public bool CanExecRecover
        {
            get
            {
                if (CanExec)
                    return CanRecover(GetCurrent());
                else
                    return IsSelection;
            }
        }

        public bool CanExecDetach
        {
            get
            {
                // Detach is offered only in admin mode, regardless of selection.
                if (IsAdmin)
                {
                    if (CanExec)
                        return CanDetach(GetCurrent());
                    else
                        return IsSelection;
                }
                return false;
            }
        }

        public bool CanExecSale
        {
            get
            {
                // Sales are enabled for a single target or any selection. Store and remainder
                // checks happen only when the command runs.
                return CanExec || IsSelection;
            }
        }

        /// <summary>
        /// Used by the range commands when nothing is selected. GetCurrent may return null, which
        /// CanDelete rejects.
        /// </summary>
        private void DeleteCurrent()
        {
            var obj = GetCurrent();
            if (CanDelete(obj))
                Delete(obj);
        }

        private void RecoveryCurrent()
        {
            var obj = GetCurrent();
            if (CanRecover(obj))
                Recover(obj);
        }

        private void DetachCurrent()
        {
            var obj = GetCurrent();
            if (CanDetach(obj))
                Detach(obj);
        }

        /// <summary>
        /// Returns null unless CanExec holds. Otherwise it prefers Selected over Current, so with
        /// one selected row the grid's selected item wins over the cursor row.
        /// </summary>
        private KIZEntity GetCurrent()
        {
            if (CanExec)
            {
                KIZEntity __selected = Selected;
                KIZEntity __current = Current;
                if (__selected != null)
                    return __selected;
                else if (__current != null)
                    return __current;
            }
            return null;
        }

        /// <summary>
        /// Only visible KIZ that are not attached to an owner can be deleted.
        /// </summary>
        private bool CanDelete(KIZEntity kiz)
        {
            if (kiz != null
                && !kiz.IsHide
                && kiz.Owner == null)
                return true;
            return false;
        }

        /// <summary>
        /// Detach needs a visible KIZ that is attached to an owner, the opposite owner condition to
        /// CanDelete.
        /// </summary>
        private bool CanDetach(KIZEntity kiz)
        {
            if (kiz != null
                && !kiz.IsHide
                && kiz.Owner != null)
                return true;
            return false;
        }

        /// <summary>
        /// Any hidden KIZ can be recovered, whether or not it has an owner.
        /// </summary>
        private bool CanRecover(KIZEntity kiz)
        {
            if (kiz != null
                && kiz.IsHide)
                return true;
            return false;
        }        

        #endregion

        /// <summary>
        /// Appends to the list created in the constructor and sets the backing field directly, so
        /// no property change or list rebuild happens during construction.
        /// </summary>
        private void UpdateStoreList()
        {
            // первые два - фиктивные варианты отбора КИЗов
            StorageLocationList.Add(new StorageLocation());
            StorageLocationList.Add(new StorageLocation(null));

            // One location entry per store in the database, in the order the Stores collection
            // returns them.
            foreach (var item in _database.Database.Stores)
            {
                StorageLocation sl = new StorageLocation(item);
                StorageLocationList.Add(sl);
            }

            _selectedStorageLocation = StorageLocationList[0];
        }

        /// <summary>
        /// Заполнение списка фильтров КИЗ
        /// </summary>
        private void UpdateKizFilters()
        {
            // Clearing first keeps the list free of duplicate enum values if this runs more than
            // once.
            KizFilters.Clear();

            foreach (TypeShowKiz item in Enum.GetValues(typeof(TypeShowKiz)))
                KizFilters.Add(item);

            _selectedKizFilter = KizFilters[0];
        }

        /// <summary>
        /// Выборка КИЗ на основании фильтра
        /// </summary>
        private void UpdateKizList()
        {
            // At most one of predicate and list ends up set. With neither set, the full
            // FilteredKIZList is shown, as happens for AtStore with the all-locations placeholder
            // or for any filter value not handled below.
            Func<KIZEntity, bool> predicate = null;
            List<KIZEntity> list = null;

            if (_selectedKizFilter == TypeShowKiz.AtStore)
            {
                if (!_selectedStorageLocation.All)
                {                    
                    // The lambda reads the _selectedStorageLocation field when the query is
                    // enumerated, not when it is built, because KIZes holds a deferred Where.
                    predicate = k => k.Owner != null 
                        && k.Owner.Store == _selectedStorageLocation.StoreLocation;
                }
            } else if (_selectedKizFilter == TypeShowKiz.Unmarked)
            {
                predicate = k => k.IsUnMarked;
            } else
            {
                // These projections are deferred, so every Contains call below enumerates the move
                // or sale positions again for each KIZ tested.
                var moves = _database.Database.MovePositions.Select<MovePosition, KIZEntity>(mp => { return mp.Kiz; });
                var sales = _database.Database.SalePositions.Select<SalePosition, KIZEntity>(sp => { return sp.Kiz; });
                if (_selectedKizFilter == TypeShowKiz.Exist)
                { 
                    if (!_selectedStorageLocation.All)
                    {
                        // Exist with a concrete store keeps KIZ owned at that store that appear in
                        // no move or sale position. With all locations, IsMarked replaces the
                        // store test.
                        predicate = k => k.Owner != null
                            && k.Owner.Store == _selectedStorageLocation.StoreLocation
                            && !moves.Contains(k)
                            && !sales.Contains(k);
                    }
                    else
                    {
                        predicate = k => k.IsMarked
                            && !moves.Contains(k)
                            && !sales.Contains(k);
                    }
                }
                else if (_selectedKizFilter == TypeShowKiz.Out)
                {
                    // Out builds a ready list of KIZ found in move and sale positions. A KIZ
                    // referenced by several positions is added once per position.
                    list = new List<KIZEntity>();
                    if (_selectedStorageLocation.All)
                    {
                        list.AddRange(moves);
                        list.AddRange(sales);
                    }
                    else
                    {
                        // Store filtering here reads k.Owner.Store with no null check on Owner.
                        list.AddRange(moves.Where<KIZEntity>(k => { return k.Owner.Store == _selectedStorageLocation.StoreLocation; }));
                        list.AddRange(sales.Where<KIZEntity>(k => { return k.Owner.Store == _selectedStorageLocation.StoreLocation; }));
                    }
                }
            }
            // The final selection is applied through the overload, which applies the predicate or
            // list to FilteredKIZList.
            UpdateKizList(predicate, list);            
        }

        /// <summary>
        /// Обновление выборки КИЗ
        /// </summary>
        private void UpdateKizList(Func<KIZEntity,bool> predicate, List<KIZEntity> list)
        {

            // A predicate takes priority over a list. Both are combined with FilteredKIZList only
            // in the predicate case, since the Out list comes from positions directly.
            if (predicate != null)
            {
                KIZes = _database.KIZManager.FilteredKIZList.Where(predicate);
                return;
            }
            if (list != null)
            {
                KIZes = list;
                return;
            }
            KIZes = _database.KIZManager.FilteredKIZList;
        }

        /// <summary>
        /// признак доступности фильтра по расположению (только для продаж и наличия)
        /// </summary>
        public bool CanChooseStore
        {
            // Matches the filters whose UpdateKizList branch reads _selectedStorageLocation; the
            // setter of SelectedKizFilter uses it to reset the location for the others.
            get { return (_selectedKizFilter == TypeShowKiz.AtStore || _selectedKizFilter == TypeShowKiz.Exist || _selectedKizFilter == TypeShowKiz.Out); }
        }

        /// <summary>
        /// Plain bindable flag: the setter only stores the value and raises a notification when it
        /// changes.
        /// </summary>
        private bool isEnableRemoveKiz;
        /// <summary>
        /// Возможность удалять КИЗ
        /// </summary>
        public bool IsEnableRemoveKiz
        {
            get { return isEnableRemoveKiz; }
            set
            {
                if (isEnableRemoveKiz == value)
                    return;
                isEnableRemoveKiz = value;
                RaisePropertyChanged("IsEnableRemoveKiz");
            }
        }

        private bool isEnableUnpinKiz;
        /// <summary>
        /// Возможность отвязывать КИЗ
        /// </summary>
        public bool IsEnableUnpinKiz
        {
            get { return isEnableUnpinKiz; }
            set
            {
                if (isEnableUnpinKiz == value)
                    return;
                isEnableUnpinKiz = value;
                RaisePropertyChanged("IsEnableUnpinKiz");
            }
        }

        private bool isEnableRecoverKiz;
        /// <summary>
        /// Возможность восстанавливать КИЗ
        /// </summary>
        public bool IsEnableRecoverKiz
        {
            get { return isEnableRecoverKiz; }
            set
            {
                if (isEnableRecoverKiz == value)
                    return;
                isEnableRecoverKiz = value;
                RaisePropertyChanged("IsEnableRecoverKiz");
            }
        }

        /// <summary>
        /// Names raised by RaiseCanExec; they must match the property names CanExec, CanExecDelete,
        /// CanExecRecover and CanExecDetach.
        /// </summary>
        private readonly string CanExecPropertyName = "CanExec";
        private readonly string CanExecDeletePropertyName = "CanExecDelete";
        private readonly string CanExecRecoverPropertyName = "CanExecRecover";
        private readonly string CanExecDetachPropertyName = "CanExecDetach";

        private ExtendedObservableCollection<KIZEntity> _selectedKIZs;
        /// <summary>
        /// Список выбранных КИЗов на форме (может быть множественным)
        /// </summary>
        public ExtendedObservableCollection<KIZEntity> SelectedRows
        {
            get { return _selectedKIZs; }
            // Replacing the collection re-raises every availability flag, because CanExec and
            // IsSelection read the new collection's Count.
            set
            {
                if (_selectedKIZs == value)
                    return;
                _selectedKIZs = value;
                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("CanExecDetach");
                RaisePropertyChanged("CanExecSale");
                RaisePropertyChanged("IsSelection");
                RaisePropertyChanged("SelectedRows");
            }
        }

        private KIZEntity _selected;
        public KIZEntity Selected
        {
            get { return _selected; }
            // Selected is the grid's selected item that GetCurrent prefers. Changing it re-raises
            // the per-item availability flags, which depend on the item's hidden and owner state.
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("CanExecDetach");
                RaisePropertyChanged("Selected");
                RaiseCanExec();
            }
        }

        private KIZEntity _current;
        public KIZEntity Current
        {
            get { return _current; }
            // Current is the fallback target when nothing is selected, so changing it also affects
            // CanExec and CanExecSale, not just the per-item checks.
            set
            {
                if (_current == value)
                    return;
                _current = value;
                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("CanExecDetach");
                RaisePropertyChanged("CanExecSale");
                RaisePropertyChanged("Current");
                RaiseCanExec();
            }
        }
    }
}
