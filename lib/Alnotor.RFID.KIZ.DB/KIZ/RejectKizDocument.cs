using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.DB.KIZ
{
    /// <summary>
    /// Причина списания КИЗ.
    /// </summary>
    public enum RejectType
    {
        [Description("Не указана")]
        Unknown = 0,
        [Description("Порча")]
        Damaged = 1,
        [Description("Утеря")]
        Lost = 2,
        [Description("Уничтожение")]
        Destroyed = 3,
        [Description("Ошибка в сведениях о товаре")]
        IncorrectCountry = 4
    }

    /// <summary>
    /// Списание немаркированных КИЗ (KIZes not bound to goods).
    /// </summary>
    public class RejectKizDocument : ICanExchangeWithGism, ILockable, ILogTrackerEntity
    {
        public RejectKizDocument()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<RejectKizDocumentPosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public string DocNumber { get; set; }

        public DateTime CreateDateTime { get; set; }

        /// <summary>
        /// Order the written-off KIZes were issued under.
        /// </summary>
        public int? EmitId { get; set; }

        public string RejectComment { get; set; }

        public bool IsLocked { get; set; }

        public DateTime? LockDateTime { get; set; }

        public ICollection<RejectKizDocumentPosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        [NotMapped]
        public DocumentType DocumentType => DocumentType.KIZReject;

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
    /// One KIZ written off, with the reason.
    /// </summary>
    public class RejectKizDocumentPosition
    {
        public int Id { get; set; }

        [Required]
        public KIZEntity Kiz { get; set; }

        public RejectType RejectType { get; set; }

        public RejectKizDocument RejectKizDocument { get; set; }
    }

    /// <summary>
    /// Списание маркированных КИЗ (KIZes bound to goods); also made for a sales return whose
    /// goods get a new KIZ.
    /// </summary>
    public class RejectMarkedKizDocument : ICanExchangeWithGism, ICanExchangeWithGismChild, ILockable, ILogTrackerEntity
    {
        public RejectMarkedKizDocument()
        {
            CreateDateTime = DateTime.Now;
            DocDate = DateTime.Now;
            Positions = new List<RejectMarkedKizDocumentPosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public string DocNumber { get; set; }

        public DateTime DocDate { get; set; }

        public DateTime CreateDateTime { get; set; }

        public bool IsLocked { get; set; }

        public DateTime? LockDateTime { get; set; }

        /// <summary>
        /// The sales return the write-off was made for; null for a write-off of its own.
        /// </summary>
        public SalesReturnDocument SalesReturnDocument { get; set; }

        /// <summary>
        /// The document sent before this one in a return chain. Used while the chain is sent; not
        /// stored.
        /// </summary>
        [NotMapped]
        public ICanExchangeWithGism Previous { get; set; }

        public ICollection<RejectMarkedKizDocumentPosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        IParentDocument ICanExchangeWithGismChild.Parent => SalesReturnDocument;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.KIZRejectMarked;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, DocNumber, DocDate);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// One marked KIZ written off, with the reason.
    /// </summary>
    public class RejectMarkedKizDocumentPosition
    {
        public int Id { get; set; }

        [Required]
        public KIZEntity Kiz { get; set; }

        public RejectType RejectType { get; set; }

        public RejectMarkedKizDocument RejectMarkedKizDocument { get; set; }
    }
}
