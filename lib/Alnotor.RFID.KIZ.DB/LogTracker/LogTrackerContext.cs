using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;

namespace Alnotor.RFID.KIZ.DB.LogTracker
{
    /// <summary>
    /// The change log, a database of its own: one transaction per save, with the entities it
    /// changed and their properties before and after. The schema is created when it is missing.
    /// </summary>
    public class LogTrackerContext : DbContext
    {
        static LogTrackerContext()
        {
            Database.SetInitializer<LogTrackerContext>(null);
        }

        public LogTrackerContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
            Database.CreateIfNotExists();
        }

        public DbSet<ChangeTransaction> ChangeTransactions { get; set; }

        public DbSet<ChangeItem> ChangeItems { get; set; }

        public DbSet<ChangeItemProperty> ChangeItemProperties { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // SQL Server Compact keeps an unbounded string in nvarchar(4000); a stack trace or a
            // value written as JSON is often longer, so these are ntext.
            modelBuilder.Entity<ChangeTransaction>().Property(x => x.StackTrace).IsMaxLength();
            modelBuilder.Entity<ChangeItemProperty>().Property(x => x.BeforeChange).IsMaxLength();
            modelBuilder.Entity<ChangeItemProperty>().Property(x => x.AfterChange).IsMaxLength();
        }
    }

    /// <summary>
    /// One save: when and from where.
    /// </summary>
    public class ChangeTransaction
    {
        public ChangeTransaction()
        {
            ChangeItems = new List<ChangeItem>();
        }

        public int Id { get; set; }

        public DateTime Timestamp { get; set; }

        public string StackTrace { get; set; }

        public ICollection<ChangeItem> ChangeItems { get; set; }
    }

    /// <summary>
    /// One entity added, changed or deleted in a save.
    /// </summary>
    public class ChangeItem
    {
        public ChangeItem()
        {
            ChangeItemProperties = new List<ChangeItemProperty>();
        }

        public int Id { get; set; }

        public ChangeTransaction Parent { get; set; }

        /// <summary>
        /// Full name of the entity's type.
        /// </summary>
        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public EntityState EntityState { get; set; }

        public ICollection<ChangeItemProperty> ChangeItemProperties { get; set; }
    }

    /// <summary>
    /// One property of a changed entity: its value before and after, as text (JSON for values
    /// that are not simple).
    /// </summary>
    public class ChangeItemProperty
    {
        public int Id { get; set; }

        public ChangeItem ChangeItem { get; set; }

        public string PropertyName { get; set; }

        public string BeforeChange { get; set; }

        public string AfterChange { get; set; }

        public bool IsSimpleType { get; set; }

        /// <summary>
        /// The change was made in administrator mode.
        /// </summary>
        public bool InAdminMode { get; set; }
    }
}
