/*
 * Holds goods shipped to us as the state system announced them, and the documents we send back
 * about them. IncomingMoveDocument owns the positions and three lists of replies: a confirmation
 * of KIZes, an acceptance and a refusal. Each reply constructor that takes a shipment also adds
 * the reply to that shipment's list, so both sides of the link are set before saving.
 * MoveCommitSignsDocument.Next finds the acceptance whose Previous is the same confirmation
 * instance by scanning the shipment's acceptance list. A position points to the confirmation that
 * accepted it, so unaccepted positions are those with a null MoveCommitSignsDocument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.DB.Moves;

namespace Alnotor.RFID.KIZ.DB.MoveCommits
{
    /// <summary>
    /// Приёмка: goods another organization shipped to us, as the state system announced them.
    /// It is not sent itself; its confirmation or refusal documents are.
    /// </summary>
    public class IncomingMoveDocument : IDocument, IParentDocument, ILogTrackerEntity
    {
        /// <summary>
        /// Starts every list empty so reply constructors can add themselves to a new shipment
        /// without a null check. CreateDateTime is when the record was made here, apart from
        /// MoveDate and MoveDocDate, which come with the shipment.
        /// </summary>
        public IncomingMoveDocument()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<IncomingMovePosition>();
            MoveCommitSignsDocuments = new List<MoveCommitSignsDocument>();
            MoveOrderCommitDocuments = new List<MoveOrderCommitDocument>();
            MoveOrderCancelDocuments = new List<MoveOrderCancelDocument>();
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        /// <summary>
        /// Number of the shipment order in the state system.
        /// </summary>
        public int OrderId { get; set; }

        public DateTime MoveDate { get; set; }

        public string MoveDocNum { get; set; }

        public DateTime MoveDocDate { get; set; }

        public Organization Sender { get; set; }

        public TurnoverTypeEnum TurnoverType { get; set; }

        /// <summary>
        /// IncomingMovePosition refers to two document types that both keep a list of positions.
        /// The attribute pairs this list with the position's IncomingMoveDocument property, so
        /// Entity Framework does not confuse it with the confirmation's list.
        /// </summary>
        [InverseProperty("IncomingMoveDocument")]
        public ICollection<IncomingMovePosition> Positions { get; set; }

        public ICollection<MoveCommitSignsDocument> MoveCommitSignsDocuments { get; set; }

        public ICollection<MoveOrderCommitDocument> MoveOrderCommitDocuments { get; set; }

        public ICollection<MoveOrderCancelDocument> MoveOrderCancelDocuments { get; set; }

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => "Приёмка";

        /// <summary>
        /// Passes the sender's number and date. The replies pass the same number but their own
        /// CreateDateTime, so a shipment and its replies share a number in their titles.
        /// </summary>
        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, MoveDocNum, MoveDocDate);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// One KIZ of an incoming shipment, with the model it was matched to.
    /// </summary>
    public class IncomingMovePosition
    {
        /// <summary>
        /// Backs Kiz. The setter turns null into an empty KizInfo, so the complex-type value is
        /// never null; Entity Framework does not accept a null complex type on save.
        /// </summary>
        private KizInfo _kiz = new KizInfo();

        public int Id { get; set; }

        public IncomingMoveDocument IncomingMoveDocument { get; set; }

        /// <summary>
        /// The KIZ as the sender's document gives it.
        /// </summary>
        public KizInfo Kiz { get => _kiz; set => _kiz = value ?? new KizInfo(); }

        public DressModel DressModel { get; set; }

        public decimal Price { get; set; }

        public decimal Nds { get; set; }

        /// <summary>
        /// The confirmation the position was accepted with; null while not accepted.
        /// </summary>
        public MoveCommitSignsDocument MoveCommitSignsDocument { get; set; }

        /// <summary>
        /// KIZ data from the state system.
        /// </summary>
        [ComplexType]
        public class KizInfo
        {
            /// <summary>
            /// The position holds no reference to a KIZEntity, so these text values are all it
            /// keeps to identify the KIZ.
            /// </summary>
            public string SignNum { get; set; }

            public string SignTID { get; set; }

            public string SGTIN96 { get; set; }

            public string GTIN { get; set; }
        }
    }

    /// <summary>
    /// Подтверждение КИЗ: the accepted positions of an incoming shipment.
    /// </summary>
    public class MoveCommitSignsDocument : ICanExchangeWithGism, ICanExchangeWithGismChild, ILogTrackerEntity
    {
        public MoveCommitSignsDocument()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<IncomingMovePosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        /// <summary>
        /// Sets Parent and adds the confirmation to the shipment's list, so the shipment's lists
        /// see it before saving. With a null parent, the Add call throws.
        /// </summary>
        public MoveCommitSignsDocument(IncomingMoveDocument parent)
            : this()
        {
            Parent = parent;
            parent.MoveCommitSignsDocuments.Add(this);
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        [Required]
        public IncomingMoveDocument Parent { get; set; }

        /// <summary>
        /// Pairs with IncomingMovePosition.MoveCommitSignsDocument: adding a position here and
        /// setting that property on the position describe one link. A position can therefore belong
        /// to at most one confirmation.
        /// </summary>
        [InverseProperty("MoveCommitSignsDocument")]
        public ICollection<IncomingMovePosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        /// <summary>
        /// The acceptance document made after this one.
        /// </summary>
        [NotMapped]
        public MoveOrderCommitDocument Next => Parent?.MoveOrderCommitDocuments.FirstOrDefault(x => x.Previous == this);

        /// <summary>
        /// The explicit member hands the shipment to the child-document interface as an
        /// IParentDocument. The public Parent keeps the concrete type as the mapped navigation.
        /// </summary>
        IParentDocument ICanExchangeWithGismChild.Parent => Parent;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.MoveCommitSigns;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        /// <summary>
        /// Parent?. keeps the title from throwing before the shipment is set, as after the
        /// parameterless constructor; the number then goes in as null.
        /// </summary>
        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, Parent?.MoveDocNum, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// Подтверждение приёмки: accepts the shipment with the positions confirmed before.
    /// </summary>
    public class MoveOrderCommitDocument : ICanExchangeWithGism, ICanExchangeWithGismChild, ILogTrackerEntity
    {
        public MoveOrderCommitDocument()
        {
            CreateDateTime = DateTime.Now;
            Positions = new List<IncomingMovePosition>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        /// <summary>
        /// Only the shipment's acceptance list gets the new document. previous is stored as given,
        /// may be null, and is not checked against parent. The confirmation's Next finds this
        /// document by instance, so it returns the first acceptance made with that confirmation.
        /// </summary>
        public MoveOrderCommitDocument(IncomingMoveDocument parent, MoveCommitSignsDocument previous)
            : this()
        {
            Parent = parent;
            Previous = previous;
            parent.MoveOrderCommitDocuments.Add(this);
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        [Required]
        public IncomingMoveDocument Parent { get; set; }

        /// <summary>
        /// The confirmation of KIZes this acceptance follows.
        /// </summary>
        public MoveCommitSignsDocument Previous { get; set; }

        /// <summary>
        /// IncomingMovePosition has no property of this type, so a position's membership here is
        /// kept apart from its MoveCommitSignsDocument.
        /// </summary>
        public ICollection<IncomingMovePosition> Positions { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        IParentDocument ICanExchangeWithGismChild.Parent => Parent;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.MoveOrderCommit;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, Parent?.MoveDocNum, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// Отказ от приёмки всей отгрузки.
    /// </summary>
    public class MoveOrderCancelDocument : ICanExchangeWithGism, ICanExchangeWithGismChild, ILogTrackerEntity
    {
        /// <summary>
        /// Sets up only the exchange list, because this type has no positions of its own.
        /// </summary>
        public MoveOrderCancelDocument()
        {
            CreateDateTime = DateTime.Now;
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        /// <summary>
        /// Registers the refusal in the shipment's own list, so the shipment shows it before
        /// saving. With a null parent, the Add call throws.
        /// </summary>
        public MoveOrderCancelDocument(IncomingMoveDocument parent)
            : this()
        {
            Parent = parent;
            parent.MoveOrderCancelDocuments.Add(this);
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        [Required]
        public IncomingMoveDocument Parent { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        IParentDocument ICanExchangeWithGismChild.Parent => Parent;

        [NotMapped]
        public DocumentType DocumentType => DocumentType.MoveOrderCancel;

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        /// <summary>
        /// The refusal is about the whole shipment.
        /// </summary>
        [NotMapped]
        public int RowCount => Parent?.RowCount ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        /// <summary>
        /// Like the other replies, it uses the shipment's number with its own creation time, so the
        /// title holds no number while Parent is null.
        /// </summary>
        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, Parent?.MoveDocNum, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }
}
