/*
 * Keeps one Entity Framework context open over a SQL Server Compact database file, and a second
 * long-lived context over a separate change-log database. Each entity set's in-memory Local cache
 * is exposed as a dispatcher-bound synchronized collection, and several also as views that hide
 * hidden items. LoadAll has to run first: it migrates the schema when needed, loads every set with
 * its required references, applies data patches and raises Loaded. The three save paths share one
 * approach: validate the context, then undo entries that fail. When change logging is enabled,
 * each save's changes are also recorded asynchronously in the log database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Waf.Applications.Services;
using Alnotor.Core;
using Alnotor.Core.Collections;
using Alnotor.Core.Helpers;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.LogTracker;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;
using Alnotor.RFID.KIZ.DB.IncomingDocs;
using Alnotor.RFID.KIZ.DB.Stores;
using Alnotor.RFID.KIZ.DB.ValueObject;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.DataModels.Collections;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.WPF.Collections;
using Newtonsoft.Json;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Every collection property reads the Local cache of whichever context is current, so it shows
    /// only what loading or later edits put into that context.
    /// </summary>
    public class Database : IDatabase
    {
        /// <summary>
        /// Demo-mode caps handed to LimitedCollection together with the license check; with no
        /// license, at most 25 templates and 50 models are allowed.
        /// </summary>
        private const int DressModelTemplateCountLimit = 25;
        private const int DressModelCountLimit = 50;

        /// <summary>
        /// One shared connection for the main database. Contexts are built with
        /// contextOwnsConnection false, so replacing or disposing a context leaves it open.
        /// DoRestore closes it and opens it again around the file swap.
        /// </summary>
        readonly DbConnection _connection;
        /// <summary>
        /// Not readonly because DoRestore replaces it with a fresh context after a restore.
        /// </summary>
        Context _context;

        /// <summary>
        /// Connection and context for the change-log database. The one context is shared by every
        /// thread-pool write queued in Context_Saving, which serializes those writes with a lock on
        /// it.
        /// </summary>
        readonly DbConnection _logTrackerConnection;
        readonly LogTrackerContext _logTrackerContext;

        readonly ILicenseService _licenseService;
        readonly IDispatcherService _dispatcherService;
        readonly IMessageService _messageService;
        readonly IZipService _zipService;
        readonly IFileDialogService _fileDialogService;
        readonly IWaitingService _waitingService;
        readonly IDatabaseManagerFactory _databaseManagerFactory;

        /// <summary>
        /// Built lazily on first access over the current context's Local sets. DoRestore sets them
        /// back to null so they are rebuilt over the new context.
        /// </summary>
        LimitedCollection<DressModelTemplate> _dressModelTemplates;
        LimitedCollection<DressModel> _dressModels;
        MergedObservableCollection<IDocument> _docWhichCanExchangeWithGism;

        /// <summary>
        /// Cached only while IsSingleInstanceCollection is true, like the other single-instance
        /// fields further down.
        /// </summary>
        ISyncCollection<Remain> _remains;

        public Database(
            ILicenseService licenseService,
            IMessageService messageService,
            IZipService zipService,
            IFileDialogService fileDialogService,
            IWaitingService waitingService,
            IDatabaseManagerFactory databaseManagerFactory,
            IDispatcherService dispatcherService)
        {
            _databaseManagerFactory = databaseManagerFactory;

            _licenseService = licenseService;
            _dispatcherService = dispatcherService;
            _messageService = messageService;
            _zipService = zipService;
            _fileDialogService = fileDialogService;
            _waitingService = waitingService;

            // Looks up the provider factory by its invariant name, so the SQL Server Compact 4.0
            // provider has to be registered for this to succeed.
            _connection = DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0").CreateConnection();
            _connection.ConnectionString = $"Data Source = {SingletonBase<KIZApp>.Instance.DatabaseFile};";

            _logTrackerConnection = DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0").CreateConnection();
            _logTrackerConnection.ConnectionString = $"Data Source = {SingletonBase<KIZApp>.Instance.LogTrackerDatabaseFile};";
            // The log context is built once here. Unlike the main context, it is never replaced,
            // not even by DoRestore.
            _logTrackerContext = new LogTrackerContext(_logTrackerConnection, contextOwnsConnection: false);

            // Built last, after both connections exist. GetContext also reads the
            // LogTrackerEnabled setting to decide whether to hook logging.
            _context = GetContext(false);
        }

        /// <summary>
        /// Creates a context on the shared connection and attaches Context_Saving only if logging
        /// is enabled at that moment, so toggling the setting later affects new contexts only. When
        /// the field context is about to be replaced (DoRestore), passing true detaches the handler
        /// from the old one first, so it stops writing log records. Do passes false because the
        /// field context stays in use.
        /// </summary>
        private Context GetContext(bool needUnsubscribeFromFieldContext)
        {
            if (needUnsubscribeFromFieldContext && _context != null)
            {
                _context.Saving -= Context_Saving;
            }

            var context = new Context(_connection, contextOwnsConnection: false);
            if (ConfigBase<KIZSettings>.Instance.LogTrackerEnabled)
            {
                context.Saving += Context_Saving;
            }

            return context;
        }

        /// <summary>
        /// Validates the whole context before saving. If any entry is invalid, nothing is saved and
        /// nothing is undone: the failures are logged and handed back to the caller. A clean
        /// context goes through SaveChanges, which can still throw for non-validation errors.
        /// </summary>
        public bool TrySaveChange(out List<DbEntityValidationResult> invalidResults)
        {
            invalidResults = _context.GetValidationErrors().Where(x => !x.IsValid).ToList();
            if (invalidResults.IsEmpty())
            {
                SaveChanges();
                return true;
            }

            LogInvalidValidationResults("TrySaveChange()", invalidResults);
            return false;
        }

        /// <summary>
        /// Saves after undoing every invalid change. The failures collected over all rounds decide
        /// whether a DbEntityValidationException is thrown. It is thrown only after the valid
        /// changes have been saved. The return value is false only when the round limit is reached.
        /// </summary>
        public bool SaveChangeAndRejectInvalidChanges(bool logRejecting, bool throwExceptionForInvalidChanges)
        {
            var errors = new List<DbEntityValidationResult>();
            var result = TrySaveChangeAndRejectInvalidChangesRecursion(logRejecting, false, 0, errors);
            if (throwExceptionForInvalidChanges && errors.Any())
            {
                throw new DbEntityValidationException("SaveChangeAndRejectInvalidChanges() with throwExceptionForInvalidChanges", errors);
            }
            return result;
        }

        /// <summary>
        /// Each round validates, saves when nothing is invalid, and otherwise adds the new failures
        /// to the shared list and undoes them. Validation is then repeated, because undoing some
        /// entries can change what the remaining ones are validated against. Calls with tryCount 0
        /// through 1000 do work; the call with 1001 gives up with false, so there are at most 1001
        /// validation rounds. The wasRejecting argument is not read.
        /// </summary>
        private bool TrySaveChangeAndRejectInvalidChangesRecursion(bool logRejecting, bool wasRejecting, int tryCount, List<DbEntityValidationResult> errors)
        {
            if (tryCount > 1000)
                return false;

            var invalidResults = _context.GetValidationErrors().Where(x => !x.IsValid).ToList();
            if (invalidResults.IsEmpty())
            {
                SaveChanges();
                return true;
            }

            errors.AddRange(invalidResults);
            // Built from the whole accumulated list, so entries undone in earlier rounds are
            // passed to Reject again. By then they are Detached or Unchanged, which Reject leaves
            // alone.
            var entries = errors.Select(x => x.Entry).ToList();
            if (logRejecting)
            {
                // Logs the accumulated list, so each later round repeats the entities already
                // logged.
                LogInvalidValidationResults("TrySaveChangeAndRejectInvalidChanges()", errors);
            }

            Reject(entries);
            return TrySaveChangeAndRejectInvalidChangesRecursion(logRejecting, true, tryCount + 1, errors);
        }

        /// <summary>
        /// For each failing entity, writes its full type name, its JSON body and every error
        /// message on separate lines. Everything goes to the application log in one entry. The text
        /// is also returned, so SaveChanges can use it as the message of the exception it rethrows.
        /// </summary>
        private string LogInvalidValidationResults(string prefix, IEnumerable<DbEntityValidationResult> errors)
        {
            string message = "";
            foreach (var error in errors)
            {
                var entity = error.Entry.Entity;
                var type = entity.GetType();
                string body = "";
                try
                {
                    // Json.NET throws on reference loops by default, which navigation properties
                    // can form. Any serialization failure just leaves the body empty, so logging
                    // itself never fails here.
                    body = JsonConvert.SerializeObject(entity);
                }
                catch
                {
                }

                message = message + "Для Entity [" + type.FullName + "]" + Environment.NewLine;
                message = message + "Body: " + body + Environment.NewLine;
                var errorMessages = error.ValidationErrors.Select(x => x.ErrorMessage);
                message = message + String.Join(Environment.NewLine, errorMessages) + Environment.NewLine;
            }

            SingletonBase<KIZApp>.Instance.Log.Write("Ошибка валидации базы для [" + prefix + "]: " + Environment.NewLine + message);
            return message;
        }

        /// <summary>
        /// On a validation failure, logs the errors and undoes every invalid entry, so the context
        /// can be saved again. It then throws a new exception carrying the log text. Exceptions of
        /// any other type propagate unchanged.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                _context.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                var message = LogInvalidValidationResults("SaveChanges()", ex.EntityValidationErrors);
                RejectAllInvalid(0);
                // The original exception is kept as the inner exception, so its
                // EntityValidationErrors stay available to callers.
                throw new DbEntityValidationException(message, ex);
            }
        }

        /// <summary>
        /// Same loop as the recursive save, but it never saves. Each round undoes only the entries
        /// that are invalid in that round. It stops when validation is clean, or after the round
        /// with tryCount 1001, which only logs what is still invalid.
        /// </summary>
        private void RejectAllInvalid(int tryCount)
        {
            var invalidResults = _context.GetValidationErrors().Where(x => !x.IsValid).ToList();
            if (!invalidResults.Any())
                return;

            if (tryCount > 1000)
            {
                LogInvalidValidationResults("RejectAllInvalid() Превышено число попыток! ", invalidResults);
                return;
            }

            Reject(invalidResults.Select(x => x.Entry));
            RejectAllInvalid(tryCount + 1);
        }

        /// <summary>
        /// Undoes one change per entry. An added entity is detached, which also removes it from the
        /// set's Local collection. A deletion is cancelled by marking the entity Unchanged. Entries
        /// that are already Detached or Unchanged fall through the switch untouched.
        /// </summary>
        private void Reject(IEnumerable<DbEntityEntry> entries)
        {
            foreach (var entry in entries)
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;
                    case EntityState.Deleted:
                        entry.State = EntityState.Unchanged;
                        break;
                    case EntityState.Modified:
                        // Values are copied back before the state change because marking an entry
                        // Unchanged does not revert its properties: the edited values would stay
                        // in memory and in bound views.
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        break;
                }
            }
        }

        public IDatabaseManagerFactory DatabaseManagerFactory
        {
            get { return _databaseManagerFactory; }
        }

        public ISyncCollection<DressModel> DressModels
        {
            get
            {
                // The limited list is built once per context over the Local set. The license check
                // is passed as a delegate rather than a value. Each get still wraps it in a new
                // SyncCollection.
                var collection = _dressModels ??
               (_dressModels = new LimitedCollection<DressModel>(_context.DressModels.Local,
                   IsNotLicensed,
                   DressModelCountLimit,
                   $"Отсутствует лицензия на программу. В демо-режиме можно использовать до {DressModelCountLimit} моделей."));
                return this.CreateSyncCollection(collection);
            }
        }

        /// <summary>
        /// Each get builds the view from a fresh synchronized wrapper, and Filter is the view's
        /// predicate, so hidden models are excluded from the view without being removed from the
        /// set.
        /// </summary>
        public IListCollectionView<DressModel> FilteredDressModels
        {
            get { return GetFilteredCollection(DressModels); }
        }

        public ISyncCollection<DressModelTemplate> DressModelTemplates
        {
            get
            {
                var collection = _dressModelTemplates ??
                (_dressModelTemplates = new LimitedCollection<DressModelTemplate>(_context.DressModelTemplates.Local,
                    IsNotLicensed,
                    DressModelTemplateCountLimit,
                    $"Отсутствует лицензия на программу. В демо-режиме можно использовать до {DressModelTemplateCountLimit} шаблонов моделей."));

                return this.CreateSyncCollection(collection);
            }
        }

        public IListCollectionView<DressModelTemplate> FilteredDressModelTemplates
        {
            get { return GetFilteredCollection(DressModelTemplates); }
        }

        public ISyncCollection<KIZEntity> KIZEntities
        {
            // A new wrapper on every access. Only the properties that check
            // IsSingleInstanceCollection cache theirs.
            get { return this.CreateSyncCollection(_context.KIZes.Local); }
        }

        public IListCollectionView<KIZEntity> FilteredKIZEntities
        {
            get { return GetFilteredCollection(KIZEntities); }
        }


        public ISyncCollection<MoveDocument> MoveDocuments
        {
            get { return this.CreateSyncCollection(_context.MoveDocuments.Local); }
        }

        public IListCollectionView<MoveDocument> FilteredMoveDocuments
        {
            get { return GetFilteredCollection(MoveDocuments); }
        }


        public ISyncCollection<Remain> Remains
        {
            get
            {
                // In single-instance mode the first wrapper is stored and returned on every later
                // get. It stays bound to the Local set of the context that was current when it was
                // created.
                if (_isSingleInstanceCollection)
                {
                    return _remains ?? (_remains = this.CreateSyncCollection(_context.Remains.Local));
                }
                return this.CreateSyncCollection(_context.Remains.Local);
            }
        }

        public IListCollectionView<Remain> FilteredRemains
        {
            get { return GetFilteredCollection(Remains); }
        }


        public ISyncCollection<SaleDocument> SaleDocuments
        {
            get { return this.CreateSyncCollection(_context.SaleDocuments.Local); }
        }

        public IListCollectionView<SaleDocument> FilteredSaleDocuments
        {
            get { return GetFilteredCollection(SaleDocuments); }
        }

        /// <summary>
        /// Read on every getter call. Setting it after a wrapper has been cached does not clear
        /// that cache, and setting it false does not drop one already stored.
        /// </summary>
        private bool _isSingleInstanceCollection;
        // Стандартные справочники, чтобы работал биндинг со вьюмоделями
        public bool IsSingleInstanceCollection
        {
            get { return _isSingleInstanceCollection; }
            set { _isSingleInstanceCollection = value; }
        }

        private ISyncCollection<Size> _sizes;
        public ISyncCollection<Size> Sizes
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _sizes ?? (_sizes = this.CreateSyncCollection(_context.Sizes.Local));
                }
                return this.CreateSyncCollection(_context.Sizes.Local);
            }
        }

        private ISyncCollection<RemainMovement> _remainMovements;

        public ISyncCollection<RemainMovement> RemainMovements
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _remainMovements ?? (_remainMovements = this.CreateSyncCollection(_context.RemainMovements.Local));
                }
                return this.CreateSyncCollection(_context.RemainMovements.Local);
            }
        }

        private ISyncCollection<MarkingSession> _markingSessions;

        public ISyncCollection<MarkingSession> MarkingSessions
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _markingSessions ?? (_markingSessions = this.CreateSyncCollection(_context.MarkingSessions.Local));
                }
                return this.CreateSyncCollection(_context.MarkingSessions.Local);
            }
        }

        private ISyncCollection<TNVED> _tNVEDes;
        public ISyncCollection<TNVED> TNVEDes
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _tNVEDes ?? (_tNVEDes = this.CreateSyncCollection(_context.TNVEDes.Local));
                }
                return this.CreateSyncCollection(_context.TNVEDes.Local);
            }
        }

        private ISyncCollection<Declaration> _declarations;
        public ISyncCollection<Declaration> Declarations
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _declarations ?? (_declarations = this.CreateSyncCollection(_context.Declarations.Local));
                }
                return this.CreateSyncCollection(_context.Declarations.Local);
            }
        }

        private ISyncCollection<BrandName> _brands;
        public ISyncCollection<BrandName> Brands
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _brands ?? (_brands = this.CreateSyncCollection(_context.BrandNames.Local));
                }
                return this.CreateSyncCollection(_context.BrandNames.Local);
            }
        }

        private ISyncCollection<Color> _colors;
        public ISyncCollection<Color> Colors
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _colors ?? (_colors = this.CreateSyncCollection(_context.Colors.Local));
                }
                return this.CreateSyncCollection(_context.Colors.Local);
            }
        }

        private ISyncCollection<LabelName> _labelNames;
        public ISyncCollection<LabelName> LabelNames
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _labelNames ?? (_labelNames = this.CreateSyncCollection(_context.LabelNames.Local));
                }
                return this.CreateSyncCollection(_context.LabelNames.Local);
            }
        }

        private ISyncCollection<SleeveType> _sleeveTypes;
        public ISyncCollection<SleeveType> SleeveTypes
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _sleeveTypes ?? (_sleeveTypes = this.CreateSyncCollection(_context.SleeveType.Local));
                }
                return this.CreateSyncCollection(_context.SleeveType.Local);
            }
        }

        private ISyncCollection<CollarType> _collarTypes;
        public ISyncCollection<CollarType> CollarTypes
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _collarTypes ?? (_collarTypes = this.CreateSyncCollection(_context.CollarType.Local));
                }
                return this.CreateSyncCollection(_context.CollarType.Local);
            }
        }

        private ISyncCollection<Country> _countries;
        public ISyncCollection<Country> Countries
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _countries ?? (_countries = this.CreateSyncCollection(_context.Countries.Local));
                }
                return this.CreateSyncCollection(_context.Countries.Local);
            }
        }

        private ISyncCollection<Manufacturer> _manufacturers;
        public ISyncCollection<Manufacturer> Manufacturers
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _manufacturers ?? (_manufacturers = this.CreateSyncCollection(_context.Manufacturers.Local));
                }
                return this.CreateSyncCollection(_context.Manufacturers.Local);
            }
        }

        private ISyncCollection<FurType> _furTypes;
        public ISyncCollection<FurType> FurTypes
        {
            get
            {
                if (_isSingleInstanceCollection)
                {
                    return _furTypes ?? (_furTypes = this.CreateSyncCollection(_context.FurTypes.Local));
                }
                return this.CreateSyncCollection(_context.FurTypes.Local);
            }
        }

        public ISyncCollection<Store> Stores
        {
            get { return this.CreateSyncCollection(_context.Stores.Local); }
        }


        public ISyncCollection<SalePositionDocType> SalePositionDocType
        {
            get { return this.CreateSyncCollection(_context.SalePositionDocType.Local); }
        }

        public ISyncCollection<SalePosition> SalePositions
        {
            get { return this.CreateSyncCollection(_context.SalePositions.Local); }
        }

        public ISyncCollection<MarkingItem> MarkingItems
        {
            get { return this.CreateSyncCollection(_context.MarkingItems.Local); }
            
        }

        public ISyncCollection<MarkirovkaExchangeDocument> MarkirovkaExchangeDocuments
        {
            get { return this.CreateSyncCollection(_context.MarkirovkaExchangeDocuments.Local); }
        }

        public ISyncCollection<StoreMovementDocument> StoreMovementDocuments
        {
            get { return this.CreateSyncCollection(_context.StoreMovementDocuments.Local); }
        }

        public ISyncCollection<StoreMovementPosition> StoreMovementPositions
        {
            get { return this.CreateSyncCollection(_context.StoreMovementPositions.Local); }
        }

        public ISyncCollection<GS1ExchangeTask> GS1ExchangeTasks
        {
            get { return this.CreateSyncCollection(_context.GS1ExchangeTasks.Local); }
        }


        /// <summary>
        /// Merges every document kind that is exchanged with the state system into one list. It is
        /// built once per context, from the wrappers that exist on the first call. Because
        /// MarkingSessions can be a single cached instance, the source set depends on
        /// IsSingleInstanceCollection at that moment.
        /// </summary>
        public ISyncCollection<IDocument> DocWhichCanExchangeWithGism
        {
            get
            {
                // The source wrappers are requested only on this first build. Later resets in
                // DoRestore rebuild the list from the properties as they behave at that time.
                var collection = _docWhichCanExchangeWithGism ??
                  (_docWhichCanExchangeWithGism = new MergedObservableCollection<IDocument>(
                      MarkingSessions,
                      SaleDocuments,
                      MoveDocuments,
                      IncomingMoveDocuments,
                      MoveCommitSignsDocuments,
                      MoveOrderCommitDocuments,
                      MoveOrderCancelDocuments,
                      RejectMarkedKizDocuments,
                      RejectKizDocuments,
                      SaleReturnDocuments,
                      ReturnSigns,
                      SignDetails));

                return this.CreateSyncCollection(collection);
            }
        }

        public ISyncCollection<Organization> Organizations
        {
            get { return this.CreateSyncCollection(_context.Organizations.Local); }
        }

        public ISyncCollection<MovePosition> MovePositions
        {
            get { return this.CreateSyncCollection(_context.MovePositions.Local); }
        }

        public ISyncCollection<GismStokedMarkedKizSyncItem> GismStokedMarkedKizSyncItems
        {
            get { return this.CreateSyncCollection(_context.GismStockedMarkedKizSyncItems.Local); }
        }

        public ISyncCollection<GismStokedMarkedKizSyncSession> GismStokedMarkedKizSyncSessions
        {
            get { return this.CreateSyncCollection(_context.GismStockedMarkedKizSyncSessions.Local); }
        }

        public ISyncCollection<QueueDocItem> QueueDocItems
        {
            get { return this.CreateSyncCollection(_context.QueueDocItems.Local); }
        }

        public ISyncCollection<IncomingMoveDocument> IncomingMoveDocuments
        {
            get { return this.CreateSyncCollection(_context.IncomingMoveDocuments.Local); }
        }

        public ISyncCollection<IncomingMovePosition> IncomingMovePositions
        {
            get { return this.CreateSyncCollection(_context.IncomingMovePositions.Local); }
        }

        public ISyncCollection<MoveCommitSignsDocument> MoveCommitSignsDocuments
        {
            get { return this.CreateSyncCollection(_context.MoveCommitSignsDocuments.Local); }
        }

        public ISyncCollection<MoveOrderCommitDocument> MoveOrderCommitDocuments
        {
            get { return this.CreateSyncCollection(_context.MoveOrderCommitDocuments.Local); }
        }

        public ISyncCollection<MoveOrderCancelDocument> MoveOrderCancelDocuments
        {
            get { return this.CreateSyncCollection(_context.MoveOrderCancelDocuments.Local); }
        }

        public ISyncCollection<SalesReturnDocument> SaleReturnDocuments
        {
            get { return this.CreateSyncCollection(_context.SalesReturnDocuments.Local); }
        }

        public ISyncCollection<SalesReturnDocumentPosition> SalesReturnDocumentPositions
        {
            get { return this.CreateSyncCollection(_context.SalesReturnDocumentPositions.Local); }
        }

        public ISyncCollection<RejectKizDocument> RejectKizDocuments
        {
            get { return this.CreateSyncCollection(_context.RejectKizDocuments.Local); }
        }

        public ISyncCollection<RejectKizDocumentPosition> RejectKizDocumentPositions
        {
            get { return this.CreateSyncCollection(_context.RejectKizDocumentPositions.Local); }
        }

        public ISyncCollection<RejectMarkedKizDocument> RejectMarkedKizDocuments
        {
            get { return this.CreateSyncCollection(_context.RejectMarkedKizDocuments.Local); }
        }

        public ISyncCollection<RejectMarkedKizDocumentPosition> RejectMarkedKizDocumentPositions
        {
            get { return this.CreateSyncCollection(_context.RejectMarkedKizDocumentPositions.Local); }
        }


        public ISyncCollection<ReturnSigns> ReturnSigns
        {
            get { return this.CreateSyncCollection(_context.ReturnSigns.Local); }
        }

        public ISyncCollection<SignDetail> SignDetails
        {
            get { return this.CreateSyncCollection(_context.SignDetails.Local); }
        }

        public ISyncCollection<EmitSignsDoc12> EmitSignsDoc12s
        {
            get { return this.CreateSyncCollection(_context.EmitSignsDoc12s.Local); }
        }

        public ISyncCollection<EmitSignsDoc12Position> EmitSignsDoc12Positions
        {
            get { return this.CreateSyncCollection(_context.EmitSignsDoc12Positions.Local); }
        }

        /// <summary>
        /// Built through the dispatcher service with Filter as the predicate, so the view is
        /// created on the same thread as its source wrapper.
        /// </summary>
        private IListCollectionView<T> GetFilteredCollection<T>(ISyncCollection<T> baseCollection) where T: class
        {
            return _dispatcherService.InvokeSilent(() => ListCollectionViewFactory.GetInstance(baseCollection, Filter));
        }

        private ISyncCollection<T> CreateSyncCollection<T>(Collection<T> _base) 
        {
            // Built on the UI thread, so its current dispatcher is the application's.
            return _dispatcherService.InvokeSilent(() => new SyncCollection<T>(_base, System.Windows.Threading.Dispatcher.CurrentDispatcher));
        }

        /// <summary>
        /// Read from the current context, so after DoRestore this returns the new context's
        /// placeholder.
        /// </summary>
        public Manufacturer UnknowManufacturer
        {
            get { return _context.UnknowManufacturer; }
        }

        public BrandName UnknowBrandName
        {
            get { return _context.UnknowBrandName; }
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Order matters: the schema is migrated before any query, the sets are loaded before the
        /// patches run, and IsLoaded is set before Loaded is raised, so handlers already see true.
        /// Later calls return at once. A failed migration is only logged inside DoMigration, so
        /// loading still goes on.
        /// </summary>
        public void LoadAll()
        {
            if (IsLoaded)
                return;

            UpdateDatabaseIfNeed();
            ReloadAll();

            _context.Patch01();
            _context.Patch02_Gs1_f08_0201();
            _context.Patch03_ResetFlagIsDefaultForDeclarations();

            // Access is granted only when the database file is present on disk.
            if (System.IO.File.Exists(SingletonBase<KIZApp>.Instance.DatabaseFile))
            {
                IOHelper.GrantAccess(SingletonBase<KIZApp>.Instance.DatabaseFile);
            }

            IsLoaded = true;
            OnLoaded();
        }

        /// <summary>
        /// Loads every set into the current context, so their Local collections fill. Under Entity
        /// Framework's default merge option, entities already tracked keep their in-memory values,
        /// so a reload adds new rows rather than discarding pending edits. SetParents runs last
        /// because it needs every exchanged document loaded.
        /// </summary>
        public void ReloadAll()
        {
            //нужна загрузка если вдруг используется истинный offline сценарий работы без сервера
            Load(_context.DressModelTemplates);
            Load(_context.DressModels);

            Load(_context.LabelNames);
            Load(_context.SleeveType);
            Load(_context.CollarType);
            Load(_context.DressTypes);
            Load(_context.FurTypes);
            Load(_context.Colors);
            Load(_context.Sizes);

            Load(_context.Manufacturers);
            Load(_context.Countries);
            Load(_context.BrandNames);

            Load(_context.Declarations);

            Load(_context.Images);

            Load(_context.KIZes);
            Load(_context.MarkingSessions);
            Load(_context.Stores);

            Load(_context.Remains);
            Load(_context.RemainMovements);

            Load(_context.TNVEDes);
            Load(_context.GS1ExchangeTasks);
            Load(_context.SaleDocuments);
            Load(_context.SalePositions);
            Load(_context.SalePositionDocType);
            Load(_context.MarkingItems);
            Load(_context.StoreMovementDocuments);
            Load(_context.StoreMovementPositions);

            Load(_context.MarkirovkaExchangeDocuments);
            Load(_context.MarkirovkaExchangeDocumentTickets);
            Load(_context.Organizations);
            Load(_context.MoveDocuments);
            Load(_context.MovePositions);

            Load(_context.GismStockedMarkedKizSyncItems);
            Load(_context.GismStockedMarkedKizSyncSessions);

            Load(_context.QueueDocItems);

            Load(_context.IncomingMoveDocuments);
            Load(_context.IncomingMovePositions);

            Load(_context.MoveCommitSignsDocuments);
            Load(_context.MoveOrderCommitDocuments);
            Load(_context.MoveOrderCancelDocuments);

            Load(_context.SalesReturnDocuments);
            Load(_context.SalesReturnDocumentPositions);

            Load(_context.RejectKizDocuments);
            Load(_context.RejectKizDocumentPositions);
            Load(_context.RejectMarkedKizDocuments);
            Load(_context.RejectMarkedKizDocumentPositions);

            Load(_context.ReturnSigns);
            Load(_context.SignDetails);

            Load(_context.SalesReturnDocumentPositions);

            Load(_context.EmitSignsDoc12s);
            Load(_context.EmitSignsDoc12Positions);

            SetParents();
        }

        /// <summary>
        /// Gives each exchange record a reference back to the document that owns it. Documents
        /// whose ExchangeDocuments is null are skipped. On the first call this also builds the
        /// merged document list.
        /// </summary>
        private void SetParents()
        {
            foreach (var doc in DocWhichCanExchangeWithGism.OfType<ICanExchangeWithGism>())
            {
                if (doc.ExchangeDocuments == null)
                    continue;

                foreach (var exDoc in doc.ExchangeDocuments)
                {
                    exDoc.SetParent(doc);
                }
            }
        }

        /// <summary>
        /// Eager-loads each public property marked Required whose type is a class other than string
        /// and is not a complex type. Collection properties typed as interfaces are not classes, so
        /// they are never included. For example, a Required Manufacturer reference is included, but
        /// a Required string is not.
        /// </summary>
        private void Load<T>(IDbSet<T> dbSet) where T : class
        {
            var type = typeof(T);
            var requiredAttributeType = typeof(RequiredAttribute);
            var includedProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => PropertyTypePredicate(p.PropertyType) && Attribute.IsDefined(p, requiredAttributeType))
                .Select(x => x.Name);
            IQueryable<T> query = dbSet;
            foreach (var includedProperty in includedProperties)
                query = query.Include(includedProperty);
            // Runs the query and attaches the results to the context, which fills the set's Local
            // collection.
            query.Load();
        }

        private bool PropertyTypePredicate(Type propertyType)
        {
            return propertyType.IsClass
                   && propertyType != typeof(string)
                   && !Attribute.IsDefined(propertyType, typeof(System.ComponentModel.DataAnnotations.Schema.ComplexTypeAttribute));
        }

        /// <summary>
        /// The context decides whether migration is needed; if not, no waiting dialog is shown.
        /// </summary>
        private void UpdateDatabaseIfNeed()
        {
            if (!_context.NeedMigration())
                return;

            DoMigration();
        }

        /// <summary>
        /// The migration backs up into the backup folder and logs the names of any applied
        /// migrations. On failure the exception is logged and not rethrown. If the user confirms,
        /// the database file and the log file are zipped to a path they choose.
        /// </summary>
        private void DoMigration()
        {
            Action<IWaitingService> action = ws => 
            {
                try
                {
                    string[] appliedMigrations;
                    _context.UpdateDatabaseIfNeed(SingletonBase<KIZApp>.Instance.BackupFolder, SingletonBase<KIZApp>.Instance.Log,
                        out appliedMigrations);

                    if (appliedMigrations != null && appliedMigrations.Length > 0)
                    {
                        SingletonBase<KIZApp>.Instance.Log.Write(
                            $"Успешно применены миграции: {String.Join("; ", appliedMigrations)}");
                    }
                }
                catch (Exception ex)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write("Ошибка при попытке обновления базы: ", ex);

                    if (_messageService.ShowOKCancelQuestion("База данных не смогла автоматически обновиться. Для продолжения работы настоятельно рекомендуем связаться с нашей техподдержкой по электронной почте support@helpdesk.example \rВложите в письмо файл дампа программы, который будет предложено сохранить после нажатия клавиши OK."))
                    {
                        var fileType = new FileType("Дамп программы", ".zip");
                        FileDialogResult result = _fileDialogService.ShowSaveFileDialog(fileType, "UpdateDbDump.zip");
                        if (result.IsValid)
                        {
                            _zipService.ToZip(result.FileName, new[] { SingletonBase<KIZApp>.Instance.DatabaseFile, SingletonBase<KIZApp>.Instance.LogFile });
                        }

                    }
                }
            };

            // On the first run the migration runs directly on the calling thread with no waiting
            // dialog. Otherwise it runs through the waiting service under a title and a warning
            // not to interrupt.
            if (SingletonBase<KIZApp>.Instance.FirstTimeRunning)
            {
                action(_waitingService);
            }
            else
            {
                _waitingService.Run("Миграция базы данных", $"Идёт миграция базы данных.{Environment.NewLine}Не прерывайте процесс во избежание повреждения данных!", action, true);
            }
        }

        /// <summary>
        /// Errors are only logged, so callers cannot tell whether the backup file was written.
        /// </summary>
        public void DoBackup(string filename)
        {
            try
            {
                _context.DoBackup(filename);
            }
            catch (Exception ex)
            {
                SingletonBase<KIZApp>.Instance.Log.Write("Ошибка при попытке бэкапа базы: ", ex);
            }
        }

        public void DoBackup()
        {
            // Named after the current local time, with the day before the month and the month
            // without a leading zero.
            string backupfile = System.IO.Path.Combine(SingletonBase<KIZApp>.Instance.BackupFolder, $"{DateTime.Now.ToString("yyyy_dd_M HH_mm_ss")}.sdf");
            DoBackup(backupfile);
        }

        /// <summary>
        /// Backs up the current database first, so the restored file can still be undone; if the
        /// backup fails, nothing is restored. The shared connection is closed while the file is
        /// replaced, then opened again. A new context is built with the log handler of the old one
        /// detached, and the merged and limited lists are built anew over it. The data is then
        /// reloaded without running the patches or raising Loaded. Any failure is only logged,
        /// which can leave the connection closed.
        /// </summary>
        public void DoRestore(string filepath)
        {
            try
            {
                string backupfile = System.IO.Path.Combine(SingletonBase<KIZApp>.Instance.BackupFolder, $"{DateTime.Now.ToString("yyyy_dd_M HH_mm_ss")}.sdf");
                _context.DoBackup(backupfile);

                //Close old connection
                _connection.Close();

                //Restore file and open new connection
                _context.DoRestore(filepath);
                _connection.Open();

                _context = GetContext(needUnsubscribeFromFieldContext: true);
                // Only these three lazily built lists are reset here.
                _docWhichCanExchangeWithGism = null;
                _dressModels = null;
                _dressModelTemplates = null;

                IsLoaded = false;
                ReloadAll();
            }
            catch (Exception ex)
            {
                SingletonBase<KIZApp>.Instance.Log.Write("Ошибка при попытке восстановления базы: ", ex);
            }
        }

        private bool IsNotLicensed()
        {
            return !_licenseService.IsLicensed;
        }

        public event EventHandler Loaded;
        protected void OnLoaded()
        {
            if (Loaded != null)
                Loaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds to the current context only. Nothing is written until a save method is called.
        /// </summary>
        public void AddRangeKiz(IEnumerable<KIZEntity> range)
        {
            _context.KIZes.AddRange(range);
        }

        /// <summary>
        /// Runs the callback against a separate short-lived context on the same connection and
        /// saves it directly, so the validation handling of SaveChanges above does not apply. The
        /// main context does not see those changes until a reload. With needReload, new rows
        /// appear, but entities it already tracks keep their old in-memory values. The log handler
        /// attached by GetContext is detached at the end.
        /// </summary>
        public void Do(Action<Context> transaction, bool needReload)
        {
            var context = GetContext(needUnsubscribeFromFieldContext: false);
            transaction(context);
            context.SaveChanges();
            if(needReload)
                ReloadAll();
            context.Saving -= Context_Saving;
        }

        /// <summary>
        /// When ShowHided is on, every item passes. Otherwise only items implementing IHidable with
        /// IsHide true are rejected; other objects, and null, pass.
        /// </summary>
        public bool Filter(object item)
        {
            if (ConfigBase<KIZSettings>.Instance.ShowHided)
                return true;

            var hidable = item as IHidable;

            if (hidable?.IsHide ?? false)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Log records are written on a thread-pool thread so that saving does not wait on the log
        /// database. The changes are read here, while the context still holds them as they were
        /// saved; after the save they are accepted and tell nothing. The lock serializes access to
        /// the one shared log context, and any error is only written to the application log. Only
        /// entities implementing ILogTrackerEntity are recorded. Deleted entries get no property
        /// list.
        /// </summary>
        private void Context_Saving(object sender, ValidateEntityArgs args)
        {
            try
            {
                // Copies the stack trace and timestamp supplied with the save event onto the log
                // transaction.
                var transaction = new ChangeTransaction();
                transaction.StackTrace = args.StackTrace;
                transaction.Timestamp = args.Timestamp;


                foreach (DbEntityEntry change in args.Changes)
                {
                    var entity = change.Entity;
                    if (entity is ILogTrackerEntity)
                    {
                        var logTrackerEntity = entity as ILogTrackerEntity;
                        var item = new ChangeItem();
                        item.EntityId = logTrackerEntity.Id;
                        item.EntityType = logTrackerEntity.GetType().FullName;
                        item.EntityState = change.State;
                        // Added entries log every current value with no before-value, Modified
                        // entries log only properties that changed, and Deleted entries are
                        // recorded with their state alone.
                        if (change.State == EntityState.Added)
                        {
                            item.ChangeItemProperties = CreateChangeItemPropertiesForLogTracker(change, false);
                        }
                        else if (change.State == EntityState.Modified)
                        {
                            item.ChangeItemProperties = CreateChangeItemPropertiesForLogTracker(change, true);
                        }

                        transaction.ChangeItems.Add(item);
                    }

                }

                // The transaction is passed as the work item's state and cast back inside the
                // callback.
                ThreadPool.QueueUserWorkItem(s =>
                {
                    lock (_logTrackerContext)
                    {
                        try
                        {
                            // The write is committed with its own SaveChanges call on the shared
                            // log context.
                            _logTrackerContext.ChangeTransactions.Add(s as ChangeTransaction);
                            _logTrackerContext.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            SingletonBase<KIZApp>.Instance.Log.Write($"Ошибка в LogTracker: {ex.Message}");
                        }
                    }
                }, transaction);
            }
            catch (Exception ex)
            {
                SingletonBase<KIZApp>.Instance.Log.Write($"Ошибка в LogTracker: {ex.Message}");
            }
        }

        /// <summary>
        /// Lists properties for one entry. With useOriginalValues, a property is skipped when the
        /// objects are equal, and also when their logged strings match. The second check drops, for
        /// example, two different complex-type instances that serialize to the same JSON.
        /// </summary>
        private ICollection<ChangeItemProperty> CreateChangeItemPropertiesForLogTracker(
            DbEntityEntry change, bool useOriginalValues)
        {
            List<ChangeItemProperty> result = new List<ChangeItemProperty>();
            var properties = change.CurrentValues;
            foreach (var prop in properties.PropertyNames)
            {
                object before = null;
                if (useOriginalValues)
                    before = change.OriginalValues[prop];
                var after = properties[prop];

                if (useOriginalValues && object.Equals(before, after))
                    continue;

                ChangeItemProperty cip = new ChangeItemProperty();
                cip.PropertyName = prop;
                // Read at the moment of the save, so every property records whether admin mode was
                // on then.
                cip.InAdminMode = ConfigBase<KIZSettings>.Instance.AdminMode;
                // Shared by the after and before conversions, so a property counts as simple only
                // if neither side needed JSON.
                var isSimpleType = true;
                cip.AfterChange = GetValueForLogTracker(after, ref isSimpleType);

                if (useOriginalValues)
                {
                    cip.BeforeChange = GetValueForLogTracker(before, ref isSimpleType);
                    // C# compares strings by content here. For example, a Modified property going
                    // from null to an empty string gives "" on both sides and is skipped.
                    if (cip.BeforeChange == cip.AfterChange && change.State == EntityState.Modified)
                        continue;
                }


                cip.IsSimpleType = isSimpleType;

                result.Add(cip);

            }
            return result;
        }
        //сишарповский bool нужен для указания факта сложного типа, т.е. вернулась сериализованная строка
        private string GetValueForLogTracker(object value, ref bool isSimpleType)
        {
            // Null and an empty string are logged identically, and null leaves the flag untouched.
            if (value == null) return "";
            var type = value.GetType();
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return value.ToString();
            }
            if (type == typeof(string))
            {
                return value as string;
            }
            else
            {
                var result = JsonConvert.SerializeObject(value);
                isSimpleType = false;
                return result;
            }

        }

        /// <summary>
        /// Creates a further log context on the shared log connection, separate from the one locked
        /// in Context_Saving. Because it does not own the connection, disposing it leaves the
        /// connection open.
        /// </summary>
        public LogTrackerContext CreateLogTrackerContext()
        {
            return new LogTrackerContext(_logTrackerConnection, contextOwnsConnection: false);
        }

    }
 
}
