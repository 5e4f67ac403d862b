using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using Alnotor.RFID.KIZ.DB.IncomingDocs;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;
using Alnotor.RFID.KIZ.DB.Stores;
using Alnotor.RFID.KIZ.DB.ValueObject;
using Alnotor.RFID.KIZ.DB.Exceptions;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// The program's database (SQL Server Compact). The context works over a connection it is
    /// given; the schema is created by UpdateDatabaseIfNeed, not by Entity Framework's initializer.
    /// Entities are plain objects (no proxies, no lazy loading): the program loads every set and
    /// works on the local caches.
    /// </summary>
    public partial class Context : DbContext
    {
        static Context()
        {
            Database.SetInitializer<Context>(null);
        }

        public Context(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        /// <summary>
        /// Raised by SaveChanges with the added, changed and deleted entries, once they are written
        /// and before they are accepted: added rows already have their ids, and every entry still
        /// has its state and original values. A handler reads them before it returns.
        /// </summary>
        public event EventHandler<ValidateEntityArgs> Saving;

        public DbSet<DressModelTemplate> DressModelTemplates { get; set; }
        public DbSet<DressModel> DressModels { get; set; }
        public DbSet<LabelName> LabelNames { get; set; }
        public DbSet<SleeveType> SleeveType { get; set; }
        public DbSet<CollarType> CollarType { get; set; }
        public DbSet<DressType> DressTypes { get; set; }
        public DbSet<FurType> FurTypes { get; set; }
        public DbSet<Color> Colors { get; set; }
        public DbSet<Size> Sizes { get; set; }
        public DbSet<Manufacturer> Manufacturers { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<BrandName> BrandNames { get; set; }
        public DbSet<Declaration> Declarations { get; set; }
        public DbSet<Image> Images { get; set; }
        public DbSet<TNVED> TNVEDes { get; set; }
        public DbSet<Store> Stores { get; set; }
        public DbSet<Organization> Organizations { get; set; }

        public DbSet<KIZEntity> KIZes { get; set; }
        public DbSet<Remain> Remains { get; set; }
        public DbSet<RemainMovement> RemainMovements { get; set; }
        public DbSet<MarkingSession> MarkingSessions { get; set; }
        public DbSet<MarkingItem> MarkingItems { get; set; }
        public DbSet<GS1ExchangeTask> GS1ExchangeTasks { get; set; }
        public DbSet<MarkirovkaExchangeDocument> MarkirovkaExchangeDocuments { get; set; }
        public DbSet<MarkirovkaExchangeDocumentTicket> MarkirovkaExchangeDocumentTickets { get; set; }
        public DbSet<GismStokedMarkedKizSyncItem> GismStockedMarkedKizSyncItems { get; set; }
        public DbSet<GismStokedMarkedKizSyncSession> GismStockedMarkedKizSyncSessions { get; set; }

        public DbSet<SaleDocument> SaleDocuments { get; set; }
        public DbSet<SalePosition> SalePositions { get; set; }
        public DbSet<SalePositionDocType> SalePositionDocType { get; set; }
        public DbSet<SalesReturnDocument> SalesReturnDocuments { get; set; }
        public DbSet<SalesReturnDocumentPosition> SalesReturnDocumentPositions { get; set; }
        public DbSet<ReturnSigns> ReturnSigns { get; set; }
        public DbSet<SignDetail> SignDetails { get; set; }

        public DbSet<StoreMovementDocument> StoreMovementDocuments { get; set; }
        public DbSet<StoreMovementPosition> StoreMovementPositions { get; set; }

        public DbSet<MoveDocument> MoveDocuments { get; set; }
        public DbSet<MovePosition> MovePositions { get; set; }
        public DbSet<IncomingMoveDocument> IncomingMoveDocuments { get; set; }
        public DbSet<IncomingMovePosition> IncomingMovePositions { get; set; }
        public DbSet<MoveCommitSignsDocument> MoveCommitSignsDocuments { get; set; }
        public DbSet<MoveOrderCommitDocument> MoveOrderCommitDocuments { get; set; }
        public DbSet<MoveOrderCancelDocument> MoveOrderCancelDocuments { get; set; }

        public DbSet<RejectKizDocument> RejectKizDocuments { get; set; }
        public DbSet<RejectKizDocumentPosition> RejectKizDocumentPositions { get; set; }
        public DbSet<RejectMarkedKizDocument> RejectMarkedKizDocuments { get; set; }
        public DbSet<RejectMarkedKizDocumentPosition> RejectMarkedKizDocumentPositions { get; set; }

        public DbSet<QueueDocItem> QueueDocItems { get; set; }
        public DbSet<EmitSignsDoc12> EmitSignsDoc12s { get; set; }
        public DbSet<EmitSignsDoc12Position> EmitSignsDoc12Positions { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Links with no collection on the other side that are many-to-many all the same.
            modelBuilder.Entity<DressModelTemplate>().HasMany(x => x.OtherFurs).WithMany().Map(m => m.ToTable("DressModelTemplateOtherFurs"));
            modelBuilder.Entity<Country>().HasMany(x => x.Manufacturers).WithMany().Map(m => m.ToTable("CountryManufacturers"));
            modelBuilder.Entity<GS1ExchangeTask>().HasMany(x => x.DressModels).WithMany().Map(m => m.ToTable("GS1ExchangeTaskDressModels"));
            modelBuilder.Entity<SalesReturnDocument>().HasMany(x => x.MarkingSessions).WithMany().Map(m => m.ToTable("SalesReturnDocumentMarkingSessions"));
        }

        /// <summary>
        /// Saves. With a Saving handler the changes are written, Saving is raised, and only then
        /// are they accepted.
        /// </summary>
        public override int SaveChanges()
        {
            if (Saving == null)
                return base.SaveChanges();

            ChangeTracker.DetectChanges();
            var changes = ChangeTracker.Entries()
                .Where(x => x.State == EntityState.Added || x.State == EntityState.Modified || x.State == EntityState.Deleted)
                .ToList();
            if (changes.Count == 0)
                return base.SaveChanges();

            // As base.SaveChanges does, but without accepting the changes at once.
            if (Configuration.ValidateOnSaveEnabled)
            {
                var errors = GetValidationErrors().ToList();
                if (errors.Count > 0)
                    throw new DbEntityValidationException("Validation failed for one or more entities. See 'EntityValidationErrors' property for more details.", errors);
            }
            var objectContext = ((IObjectContextAdapter)this).ObjectContext;
            var result = objectContext.SaveChanges(SaveOptions.DetectChangesBeforeSave);
            Saving(this, new ValidateEntityArgs
            {
                Changes = changes,
                Timestamp = DateTime.Now,
                StackTrace = Environment.StackTrace
            });
            objectContext.AcceptAllChanges();
            return result;
        }

        /// <summary>
        /// The database file named by the connection's Data Source.
        /// </summary>
        private string DatabaseFile
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = Database.Connection.ConnectionString };
                object dataSource;
                return builder.TryGetValue("Data Source", out dataSource) ? Convert.ToString(dataSource).Trim() : null;
            }
        }

        /// <summary>
        /// The database has no schema yet.
        /// </summary>
        public bool NeedMigration()
        {
            return !Database.Exists();
        }

        /// <summary>
        /// Backs up an existing database file into backupFolder, then creates the schema if the
        /// database has none. appliedMigrations names the steps applied (empty when none was);
        /// the caller writes them to the application's log, which log is.
        /// </summary>
        public void UpdateDatabaseIfNeed(string backupFolder, object log, out string[] appliedMigrations)
        {
            var applied = new List<string>();
            var file = DatabaseFile;
            if (!string.IsNullOrEmpty(file) && File.Exists(file) && !string.IsNullOrEmpty(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
                var backup = Path.Combine(backupFolder, $"{Path.GetFileNameWithoutExtension(file)}_{DateTime.Now:yyyy_MM_dd HH_mm_ss}{Path.GetExtension(file)}");
                DoBackup(backup);
            }

            try
            {
                if (Database.CreateIfNotExists())
                    applied.Add("Создание базы данных");
            }
            catch (Exception ex)
            {
                throw new DatabaseUpdateException("Не удалось создать базу данных", ex);
            }

            appliedMigrations = applied.ToArray();
        }

        /// <summary>
        /// Copies the database file to filePath.
        /// </summary>
        public void DoBackup(string filePath)
        {
            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.Copy(DatabaseFile, filePath, true);
        }

        /// <summary>
        /// Replaces the database file with the copy in filePath; the connection must be closed.
        /// </summary>
        public void DoRestore(string filePath)
        {
            File.Copy(filePath, DatabaseFile, true);
        }
    }
}
