/*
 * Wraps an optional store as a selectable storage location whose display name depends on how it
 * was built.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class StorageLocation
    {
        private readonly string LOCATION_MAIN = "Основной склад";
        private readonly string LOCATION_ALL = "Не указано";

        /// <summary>
        /// Marks the "all" location, with no store attached.
        /// </summary>
        public StorageLocation()
            : this(null, true)
        {
        }

        public StorageLocation(DB.Store store)
            : this(store, false)
        {
        }

        private StorageLocation(DB.Store store, bool all)
        {
            All = all;
            StoreLocation = store;
        }

        public DB.Store StoreLocation { get; private set; }

        public bool All { get; private set; }

        public string Name
        {
            get
            {
                // All takes precedence over the store; otherwise a null store, for example from
                // the public store constructor given null, shows LOCATION_MAIN.
                return All ? LOCATION_ALL : (StoreLocation == null ? LOCATION_MAIN : StoreLocation.Name);
            }
        }
    }
}
