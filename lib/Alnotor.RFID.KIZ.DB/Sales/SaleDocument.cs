/*
 * A sale document withdraws marked goods from circulation: it holds one position per sold KIZ, and
 * each position carries its own sale date, price, VAT and the name and number of the paper that
 * recorded the sale. SalePositionDocType is a small directory of those papers. Status marks how
 * far the document has got, and each sending is kept in ExchangeDocuments, the latest of which
 * LastExchangeDocument returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;

namespace Alnotor.RFID.KIZ.DB.Sales
{
    /// <summary>
    /// Состояние документа продажи.
    /// </summary>
    public enum SaleDocStatus
    {
        /// <summary>
        /// New is the enum default, so a document made by the constructor, which does not set
        /// Status, starts as New.
        /// </summary>
        New = 0,
        Saved = 1,
        Sent = 2
    }

    /// <summary>
    /// Документ продажи (вывод из оборота) of marked goods.
    /// </summary>
    public class SaleDocument : ICanExchangeWithGism, ILockable, ILogTrackerEntity
    {
        public SaleDocument()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<SalePosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public string DocNumber { get; set; }

        public DateTime CreateDateTime { get; set; }

        public SaleDocStatus Status { get; set; }

        /// <summary>
        /// Store the goods are sold from; null for the main warehouse.
        /// </summary>
        public Store Store { get; set; }

        public bool IsLocked { get; set; }

        public DateTime? LockDateTime { get; set; }

        public ICollection<SalePosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        [NotMapped]
        public DocumentType DocumentType => DocumentType.Sale;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, DocNumber, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// Вид документа, которым оформлена продажа позиции (кассовый чек, товарный чек, ...).
    /// </summary>
    public class SalePositionDocType
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One sold KIZ in a sale document, with the document of the sale.
    /// </summary>
    public class SalePosition
    {
        public SalePosition()
        {
            // Each position is dated at its creation; ExportSales writes this date per sign, so
            // positions of one document may carry different dates.
            SaleDate = DateTime.Now;
        }

        public int Id { get; set; }

        [Required]
        public SaleDocument SaleDocument { get; set; }

        [Required]
        public KIZEntity Kiz { get; set; }

        public DateTime SaleDate { get; set; }

        /// <summary>
        /// Exported with two decimals and a point, e.g. 1500 becomes "1500.00".
        /// </summary>
        public decimal Price { get; set; }

        public decimal Nds { get; set; }

        /// <summary>
        /// ExportSales writes DocName and DocNumber, not this link, so the text has to be filled
        /// for the export.
        /// </summary>
        public SalePositionDocType DocType { get; set; }

        public string DocName { get; set; }

        public string DocNumber { get; set; }
    }
}
