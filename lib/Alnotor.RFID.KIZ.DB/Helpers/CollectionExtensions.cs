using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.DB.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the item unless the collection already holds it.
        /// </summary>
        public static void AddIfNotContains<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Contains(item))
                collection.Add(item);
        }
    }
}
