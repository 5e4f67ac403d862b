/*
 * The app's data store as the view models use it. Each entity set is exposed as an
 * ISyncCollection, and six of them also as filtered IListCollectionView views. It also offers two
 * lookup placeholders and the manager factory. Data is read in with LoadAll or ReloadAll, with
 * IsLoaded and a Loaded event alongside, and written back through one of the save methods or a Do
 * call against a Context. Backup and restore work with file paths.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Validation;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Abstract;
    using Alnotor.RFID.KIZ.DB.IncomingDocs;
    using Alnotor.RFID.KIZ.DB.KIZ;
    using Alnotor.RFID.KIZ.DB.MoveCommits;
    using Alnotor.RFID.KIZ.DB.Moves;
    using Alnotor.RFID.KIZ.DB.Sales;
    using Alnotor.RFID.KIZ.DB.Sales.GISM;
    using Alnotor.RFID.KIZ.DB.Stores;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.WPF.Collections;
    using DB.LogTracker;

    public interface IDatabase
    {
        /// <summary>
        /// Only these six entity sets have filtered views; the plain collections follow below.
        /// </summary>
        IListCollectionView<DressModel> FilteredDressModels { get; }
        IListCollectionView<DressModelTemplate> FilteredDressModelTemplates { get; }
        IListCollectionView<KIZEntity> FilteredKIZEntities { get; }
        IListCollectionView<MoveDocument> FilteredMoveDocuments { get; }
        IListCollectionView<Remain> FilteredRemains { get; }
        IListCollectionView<SaleDocument> FilteredSaleDocuments { get; }

        ISyncCollection<DressModel> DressModels { get; }
        ISyncCollection<DressModelTemplate> DressModelTemplates { get; }
        ISyncCollection<KIZEntity> KIZEntities { get; }
        ISyncCollection<MoveDocument> MoveDocuments { get; }
        ISyncCollection<Remain> Remains { get; }
        ISyncCollection<SaleDocument> SaleDocuments { get; }
        ISyncCollection<MovePosition> MovePositions { get; }
        /// <summary>
        /// The factory's own Database property returns an IDatabase, so the database and its
        /// managers can each reach the other.
        /// </summary>
        IDatabaseManagerFactory DatabaseManagerFactory { get; }
        ISyncCollection<Size> Sizes { get; }
        ISyncCollection<RemainMovement> RemainMovements { get; }
        ISyncCollection<MarkingSession> MarkingSessions { get; }
        ISyncCollection<TNVED> TNVEDes { get; }
        ISyncCollection<Declaration> Declarations { get; }
        ISyncCollection<BrandName> Brands { get; }
        ISyncCollection<Manufacturer> Manufacturers { get; }
        ISyncCollection<Color> Colors { get; }
        ISyncCollection<LabelName> LabelNames { get; }
        ISyncCollection<SleeveType> SleeveTypes { get; }
        ISyncCollection<CollarType> CollarTypes { get; }
        ISyncCollection<Country> Countries { get; }
        ISyncCollection<FurType> FurTypes { get; }
        ISyncCollection<Store> Stores { get; }



        ISyncCollection<SalePositionDocType> SalePositionDocType { get; }
        ISyncCollection<SalePosition> SalePositions { get; }
        ISyncCollection<GS1ExchangeTask> GS1ExchangeTasks { get; }
        ISyncCollection<MarkingItem> MarkingItems { get; }
        ISyncCollection<MarkirovkaExchangeDocument> MarkirovkaExchangeDocuments { get; }
        ISyncCollection<QueueDocItem> QueueDocItems { get; }

        /// <summary>
        /// These are single Manufacturer and BrandName objects, not collections like the members
        /// around them.
        /// </summary>
        Manufacturer UnknowManufacturer { get; }
        BrandName UnknowBrandName { get; }
        ISyncCollection<StoreMovementDocument> StoreMovementDocuments { get; }
        ISyncCollection<StoreMovementPosition> StoreMovementPositions { get; }
        /// <summary>
        /// This collection is typed by the IDocument abstraction, so it holds mixed document kinds,
        /// while every other collection here holds one entity type.
        /// </summary>
        ISyncCollection<IDocument> DocWhichCanExchangeWithGism { get; }
        ISyncCollection<Organization> Organizations { get; }
        ISyncCollection<GismStokedMarkedKizSyncItem> GismStokedMarkedKizSyncItems { get; }
        ISyncCollection<GismStokedMarkedKizSyncSession> GismStokedMarkedKizSyncSessions { get; }

        ISyncCollection<IncomingMoveDocument> IncomingMoveDocuments { get; }
        ISyncCollection<IncomingMovePosition> IncomingMovePositions { get; }

        ISyncCollection<MoveCommitSignsDocument> MoveCommitSignsDocuments { get; }
        ISyncCollection<MoveOrderCommitDocument> MoveOrderCommitDocuments { get; }
        ISyncCollection<MoveOrderCancelDocument> MoveOrderCancelDocuments { get; }
        ISyncCollection<SalesReturnDocument> SaleReturnDocuments { get; }
        ISyncCollection<SalesReturnDocumentPosition> SalesReturnDocumentPositions { get; }
        ISyncCollection<RejectKizDocument> RejectKizDocuments { get; }
        ISyncCollection<RejectKizDocumentPosition> RejectKizDocumentPositions { get; }
        ISyncCollection<RejectMarkedKizDocument> RejectMarkedKizDocuments { get; }
        ISyncCollection<RejectMarkedKizDocumentPosition> RejectMarkedKizDocumentPositions { get; }
        ISyncCollection<ReturnSigns> ReturnSigns { get; }
        ISyncCollection<SignDetail> SignDetails { get; }

        ISyncCollection<EmitSignsDoc12> EmitSignsDoc12s { get; }
        ISyncCollection<EmitSignsDoc12Position> EmitSignsDoc12Positions { get; }

        /// <summary>
        /// The parameterless overload takes no path. Restore always needs an explicit file path.
        /// </summary>
        void DoBackup();
        void DoBackup(string filepath);
        void DoRestore(string filepath);

        /// <summary>
        /// IAppMigration.UpAfterLoading steps depend on this having run. The ObjectId migration,
        /// for example, copies MarkirovkaExchangeDocuments into a list and would find no matches if
        /// nothing were loaded.
        /// </summary>
        void LoadAll();
        void ReloadAll();
        /// <summary>
        /// There are three ways to persist. SaveChanges returns nothing.
        /// SaveChangeAndRejectInvalidChanges returns a bool and defaults to logRejecting true and
        /// throwExceptionForInvalidChanges false. TrySaveChange returns Entity Framework validation
        /// results through its out list.
        /// </summary>
        void SaveChanges();
        bool SaveChangeAndRejectInvalidChanges(bool logRejecting = true, bool throwExceptionForInvalidChanges = false);
        bool TrySaveChange(out List<DbEntityValidationResult> invalidResults);

        /// <summary>
        /// Runs the caller's action against a Context. needReload has no default, so every caller
        /// must choose it.
        /// </summary>
        void Do(Action<Context> transaction, bool needReload);

        bool IsLoaded { get; }

        event EventHandler Loaded;
        void AddRangeKiz(IEnumerable<KIZEntity> range);

        /// <summary>
        /// Returns a LogTrackerContext, a context type separate from the Context given to Do.
        /// </summary>
        LogTrackerContext CreateLogTrackerContext();

        /// <summary>
        /// This is the only settable property on the interface.
        /// </summary>
        bool IsSingleInstanceCollection { get; set; }
    }
}
