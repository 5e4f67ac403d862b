using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;

namespace Alnotor.RFID.KIZ.DB.Moves
{
    /// <summary>
    /// Вид оборота товара; the numbers are the state system's turnover_type codes.
    /// </summary>
    public enum TurnoverTypeEnum
    {
        [Description("Продажа")]
        Selling = 1,
        [Description("Комиссия")]
        Commission = 2,
        [Description("Агентский договор")]
        AgentAgreement = 3,
        [Description("Дополнительные расходы")]
        AdditionalExpenses = 4,
        [Description("Подарочный сертификат")]
        GiftCertificate = 5
    }

    /// <summary>
    /// Отгрузка: marked goods sent to another organization.
    /// </summary>
    public class MoveDocument : ICanExchangeWithGism, ILockable, ILogTrackerEntity
    {
        public MoveDocument()
        {
            CreateDateTime = DateTime.Now;
            MoveDate = DateTime.Now;
            MoveDocDate = DateTime.Now;
            TurnoverType = TurnoverTypeEnum.Selling;
            Positions = new List<MovePosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        /// <summary>
        /// Дата отгрузки.
        /// </summary>
        public DateTime MoveDate { get; set; }

        /// <summary>
        /// Номер и дата документа отгрузки.
        /// </summary>
        public string MoveDocNum { get; set; }

        public DateTime MoveDocDate { get; set; }

        public Organization Receiver { get; set; }

        public TurnoverTypeEnum TurnoverType { get; set; }

        public bool IsLocked { get; set; }

        public DateTime? LockDateTime { get; set; }

        /// <summary>
        /// The receiver refused the goods in the state system.
        /// </summary>
        public bool CanceledByReceiverAtGism { get; set; }

        public ICollection<MovePosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        [NotMapped]
        public DocumentType DocumentType => DocumentType.Move;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        /// <summary>
        /// DocID of the last sending, to find the document by an answer of the state system.
        /// </summary>
        [NotMapped]
        public string LastExchangeDocument_DocID => LastExchangeDocument?.DocID;

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, MoveDocNum, MoveDocDate);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// One KIZ shipped, with its price.
    /// </summary>
    public class MovePosition
    {
        public int Id { get; set; }

        [Required]
        public MoveDocument MoveDocument { get; set; }

        [Required]
        public KIZEntity Kiz { get; set; }

        public decimal Price { get; set; }

        public decimal Nds { get; set; }
    }
}
