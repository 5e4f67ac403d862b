namespace Alnotor.RFID.KIZ.WPF.AppMigrations
{
    using Alnotor.RFID.KIZ.DB;

    /// <summary>
    /// A single upgrade step with two phases.
    /// </summary>
    public interface IAppMigration
    {
        /// <summary>
        /// Runs before the data is loaded.
        /// </summary>
        void Up();

        void UpAfterLoading(); // выполнится после загрузки данных  Database.LoadAll
    }
}
