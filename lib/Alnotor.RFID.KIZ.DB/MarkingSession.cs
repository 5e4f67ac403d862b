using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Документ маркировки: the KIZes bound to models in one marking session.
    /// </summary>
    public class MarkingSession : ICanExchangeWithGism, IHidable, ILockable, ILogTrackerEntity
    {
        private ICanExchangeWithGism _previous;

        public MarkingSession()
        {
            CreateDateTime = DateTime.Now;
            DocumentType = DocumentType.Marking;
            MarkingItems = new ObservableCollection<MarkingItem>();
            ExchangeDocuments = new List<MarkirovkaExchangeDocument>();
        }

        public MarkingSession(MarkingItemProductType productType)
            : this()
        {
            ProductType = productType;
        }

        public int Id { get; set; }

        public DateTime CreateDateTime { get; set; }

        /// <summary>
        /// Marking, or repeated marking when the session follows a write-off (see Previous).
        /// </summary>
        public DocumentType DocumentType { get; set; }

        /// <summary>
        /// Kind of goods marked in the session.
        /// </summary>
        public MarkingItemProductType ProductType { get; set; }

        /// <summary>
        /// Маркировка остатков; null for sessions that do not say.
        /// </summary>
        public bool? MarkingRest { get; set; }

        public bool IsHide { get; set; }

        public bool IsLocked { get; set; }

        public DateTime? LockDateTime { get; set; }

        public ICollection<MarkingItem> MarkingItems { get; set; }

        public ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; set; }

        /// <summary>
        /// The document sent before this one in a chain (a write-off of marked KIZes, when goods
        /// are marked again after a return). Used while the chain is sent; not stored.
        /// </summary>
        [NotMapped]
        public ICanExchangeWithGism Previous
        {
            get { return _previous; }
            set
            {
                _previous = value;
                if (value != null)
                    DocumentType = DocumentType.RepeatMarking;
            }
        }

        [NotMapped]
        public MarkirovkaExchangeDocument LastExchangeDocument => DocumentTexts.Last(ExchangeDocuments);

        [NotMapped]
        public int RowCount => MarkingItems?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => DocumentTexts.TypeName(DocumentType);

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, Id == 0 ? null : Id.ToString(), CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// One KIZ marked with a model in a marking session.
    /// </summary>
    public class MarkingItem
    {
        public MarkingItem()
        {
        }

        public MarkingItem(KIZEntity kiz, DressModel dressModel)
        {
            KIZEntity = kiz;
            DressModel = dressModel;
        }

        public int ID { get; set; }

        [Required]
        public KIZEntity KIZEntity { get; set; }

        [Required]
        public DressModel DressModel { get; set; }

        public MarkingSession MarkingSession { get; set; }

        public MarkingItemProductType ProductType { get; set; }
    }
}
