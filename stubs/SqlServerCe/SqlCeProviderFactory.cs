/*
 * Stand-in for SQL Server Compact 4.0, which cannot be had here: the provider factory that
 * App.config registers under the invariant name "System.Data.SqlServerCe.4.0". Its connections are
 * Effort's in-memory engine; the "Data Source" of the connection string names the database, so
 * each database file gets its own in-memory database, kept for the life of the process.
 */
using System.Data.Common;
using Effort.Provider;

namespace SqlServerCe.Effort
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => new SqlCeConnection();

        public override DbCommand CreateCommand() => EffortProviderFactory.Instance.CreateCommand();
    }

    /// <summary>
    /// An Effort connection whose database is chosen by the Data Source.
    /// </summary>
    public sealed class SqlCeConnection : EffortConnection
    {
        public override string ConnectionString
        {
            get => base.ConnectionString;
            set
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                if (builder.TryGetValue("Data Source", out var dataSource) && !builder.ContainsKey("InstanceId"))
                    builder["InstanceId"] = dataSource.ToString().Trim().ToLowerInvariant();
                base.ConnectionString = builder.ConnectionString;
            }
        }

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;
    }
}
