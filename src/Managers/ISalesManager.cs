/*
 * Sales and sales-return documents: listing them, optionally per store, numbering new ones, saving
 * or deleting them, and querying positions over a date range.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using System;
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Sales;

    public interface ISalesManager
    {
        SalePositionDocType DefaultSalePositionDocType { get; }
        IEnumerable<SaleDocument> GetSaleDocuments(Store store);
        IEnumerable<SaleDocument> GetSaleDocuments();

        IEnumerable<SalesReturnDocument> GetSaleReturnDocuments();
        IEnumerable<SalesReturnDocument> GetSaleReturnDocuments(Store store);
        IEnumerable<SalePositionDocType> SalePositionDocTypes { get; }
        void DeleteSaleDocument(SaleDocument doc);
        /// <summary>
        /// Sale documents and return documents are numbered separately.
        /// </summary>
        int GenerateNewDocNum();
        int GenerateNewReturnDocNum();
        /// <summary>
        /// Positions come back grouped, one inner sequence per dress model, for the period from
        /// startDate to endDate.
        /// </summary>
        IEnumerable<IEnumerable<SalePosition>> GetGroupedByDressModelPositions(DateTime startDate, DateTime endDate, Store store);
        IEnumerable<IEnumerable<SalePosition>> GetGroupedByDressModelPositions(DateTime startDate, DateTime endDate);
        decimal GetNDS(decimal price);
        IEnumerable<SalePosition> GetTodayPositions(DateTime startDate, Store store);
        IEnumerable<SalePosition> GetTodayPositions(DateTime startDate);
        void RemovePositioon(SalePosition deleted);
        /// <summary>
        /// Saving takes the positions removed during editing along with the document; the return,
        /// move and reject-document saves follow the same pattern.
        /// </summary>
        void SaveSaleDocument(SaleDocument doc, IEnumerable<SalePosition> deletedPositions);
        IEnumerable<KIZEntity> GetSoldKisesMarkedInGISM();
        void SaveSaleReturnDocument(SalesReturnDocument item, IEnumerable<SalesReturnDocumentPosition> deleted);
        void DeleteSaleReturnDocument(SalesReturnDocument item);
    }
}
