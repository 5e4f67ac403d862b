/*
 * Two records describe what is sent to the state marking system for a customer return: ReturnSigns
 * puts returned goods back into circulation with their KIZ, and SignDetail reports goods that were
 * marked again. Each belongs to one SalesReturnDocument through Parent and keeps its own list of
 * that return's positions and its own exchange history. The public Parent property keeps the
 * concrete type for mapping, while an explicit interface member hands it out as IParentDocument.
 * Titles are built by DocumentTexts from the type name, a number and the creation time, and the
 * NotMapped values are computed on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;

namespace Alnotor.RFID.KIZ.DB.Sales.GISM
{
    /// <summary>
    /// Возврат КИЗ в оборот: the document sent for returned goods that keep their KIZ.
    /// </summary>
    public class ReturnSigns : ICanExchangeWithGism, ICanExchangeWithGismChild, ILogTrackerEntity
    {
        /// <summary>
        /// Both dates start at the moment of creation and the lists start empty, so positions can
        /// be added before the first save.
        /// </summary>
        public ReturnSigns()
        {
            CreateDateTime = DateTime.Now;
            ReturnDate = DateTime.Now;
            Positions = new List<SalesReturnDocumentPosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public string DocNumber { get; set; }

        public DateTime CreateDateTime { get; set; }

        public DateTime ReturnDate { get; set; }

        [Required]
        public SalesReturnDocument Parent { get; set; }

        public ICollection<SalesReturnDocumentPosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        /// <summary>
        /// Explicit, so code holding the interface sees the parent as IParentDocument while the
        /// public property stays typed as SalesReturnDocument.
        /// </summary>
        IParentDocument ICanExchangeWithGismChild.Parent => Parent;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.SaleReturn;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        /// <summary>
        /// The title uses the creation time, not ReturnDate, so it does not change when the return
        /// date is edited.
        /// </summary>
        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, DocNumber, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// Сведения о КИЗ: the document sent after returned goods were marked again, with the
    /// positions concerned.
    /// </summary>
    public class SignDetail : ICanExchangeWithGism, ICanExchangeWithGismChild, ILogTrackerEntity
    {
        public SignDetail()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<SalesReturnDocumentPosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        [Required]
        public SalesReturnDocument Parent { get; set; }

        public ICollection<SalesReturnDocumentPosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        /// <summary>
        /// The marking session sent before this document. Used while the chain is sent; not stored.
        /// </summary>
        [NotMapped]
        public ICanExchangeWithGism Previous { get; set; }

        IParentDocument ICanExchangeWithGismChild.Parent => Parent;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.Remarking;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        /// <summary>
        /// SignDetail has no number of its own: an unsaved record with Id 0 gets a null number, and
        /// after saving, Id 17 gives "17".
        /// </summary>
        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, Id == 0 ? null : Id.ToString(), CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }
}
