using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.Sales.GISM;

namespace Alnotor.RFID.KIZ.DB.Sales
{
    /// <summary>
    /// What is done with a returned item.
    /// </summary>
    public enum SalesReturnDocumentPositionType
    {
        Unknown = 0,
        /// <summary>
        /// Возврат в оборот с тем же КИЗ.
        /// </summary>
        WithReturn = 3,
        /// <summary>
        /// Товар годен: the KIZ is whole, no new marking is needed (the same as WithReturn).
        /// </summary>
        Good = WithReturn,
        /// <summary>
        /// Товар снова продаётся: the unit goes back to stock with its KIZ (the same as
        /// WithReturn).
        /// </summary>
        Sale = WithReturn,
        /// <summary>
        /// Возврат в оборот со списанием КИЗ и перемаркировкой.
        /// </summary>
        WithReject = 4,
        /// <summary>
        /// Без отправки в систему «Маркировка».
        /// </summary>
        WithoutReaction = 5
    }

    /// <summary>
    /// Возврат товара покупателем. It is not sent itself: the documents made for its positions
    /// (return of KIZes, write-off of KIZes, marking, sign details) are.
    /// </summary>
    public class SalesReturnDocument : IDocument, IParentDocument, ILogTrackerEntity
    {
        public SalesReturnDocument()
        {
            CreateDateTime = DateTime.Now;
            ReturnDateTime = DateTime.Now;
            Positions = new List<SalesReturnDocumentPosition>();
            MarkingSessions = new List<MarkingSession>();
            RejectKizDocuments = new List<RejectMarkedKizDocument>();
            ReturnSigns = new List<ReturnSigns>();
            SignDetails = new List<SignDetail>();
        }

        public int Id { get; set; }

        public string DocNumber { get; set; }

        public DateTime CreateDateTime { get; set; }

        public DateTime ReturnDateTime { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Store the goods come back to; null for the main warehouse.
        /// </summary>
        public Store Store { get; set; }

        public ICollection<SalesReturnDocumentPosition> Positions { get; set; }

        /// <summary>
        /// Sessions in which the returned goods were marked.
        /// </summary>
        /// <remarks>
        /// Marked Required so that loading the set includes the links: a many-to-many link is not
        /// filled in by loading both sides alone. The list itself may be empty.
        /// </remarks>
        [Required]
        public List<MarkingSession> MarkingSessions { get; set; }

        /// <summary>
        /// Write-offs of the KIZes of returned goods.
        /// </summary>
        [InverseProperty("SalesReturnDocument")]
        public ICollection<RejectMarkedKizDocument> RejectKizDocuments { get; set; }

        [InverseProperty("Parent")]
        public ICollection<ReturnSigns> ReturnSigns { get; set; }

        [InverseProperty("Parent")]
        public ICollection<SignDetail> SignDetails { get; set; }

        [NotMapped]
        public int RowCount => Positions?.Count ?? 0;

        [NotMapped]
        public string DocumentTypeString => "Возврат товара";

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, DocNumber, CreateDateTime);

        public override string ToString()
        {
            return DocumentTitle;
        }
    }

    /// <summary>
    /// One returned item.
    /// </summary>
    public class SalesReturnDocumentPosition
    {
        public int Id { get; set; }

        [Required]
        public SalesReturnDocument SalesReturnDocument { get; set; }

        public KIZEntity Kiz { get; set; }

        /// <summary>
        /// The model returned.
        /// </summary>
        public DressModel Model { get; set; }

        /// <summary>
        /// The marking of the returned item, when it was marked with this program.
        /// </summary>
        public MarkingItem MarkingItem { get; set; }

        public decimal ReturnPrice { get; set; }

        public bool IsKizDamaged { get; set; }

        /// <summary>
        /// The item came back with its KIZ (the KIZ was read); false when it came without one.
        /// </summary>
        public bool IsDateRight { get; set; }

        /// <summary>
        /// Follows from the two checks of the return: with a whole KIZ the item goes back to
        /// circulation with it; with a damaged KIZ that KIZ is written off and the item marked anew;
        /// without a KIZ the item is only marked anew.
        /// </summary>
        [NotMapped]
        public SalesReturnDocumentPositionType Type => !IsDateRight
            ? SalesReturnDocumentPositionType.WithoutReaction
            : IsKizDamaged ? SalesReturnDocumentPositionType.WithReject : SalesReturnDocumentPositionType.WithReturn;
    }
}
