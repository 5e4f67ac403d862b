/*
 * Lists and deletes stores, moves a KIZ to a store, and fetches store movement documents.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using System;
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Stores;

    public interface IStoreManager
    {
        ICollection<Store> StoreList { get; }

        void DeleteStore(Store store);

        /// <summary>
        /// Documents are selected by a date range and a store.
        /// </summary>
        IEnumerable<StoreMovementDocument> GetDocuments(DateTime startDate, DateTime endDate, Store store);
        void MoveToStore(KIZEntity kiz, Store store);
    }
}
