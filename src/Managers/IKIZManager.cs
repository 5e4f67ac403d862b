/*
 * Access to KIZ entities: full and filtered lists, lists ready for sale or marking, lookup by sign
 * number, deletion and recovery, and the two kinds of reject documents.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.KIZ;

    public interface IKIZManager
    {
        ICollection<KIZEntity> KIZList { get; }
        ICollection<KIZEntity> FilteredKIZList { get; }
        /// <summary>
        /// Sale lists can be drawn from a store, a remain, any given collection, or all entities.
        /// </summary>
        IEnumerable<KIZEntity> KIZListForSale(Store store);
        IEnumerable<KIZEntity> KIZListForSale();
        IEnumerable<KIZEntity> KIZListForSale(Remain remain);

        IEnumerable<KIZEntity> KIZListForSale(ICollection<KIZEntity> kizCollection);

        IEnumerable<KIZEntity> UnmarkedKIZList { get; }

        IEnumerable<KIZEntity> GetUnmarkedKIZList(bool isMarkingRest);

        IEnumerable<KIZEntity> GetUnifyKIZList();

        KIZEntity GetKIZBySignNum(string signNum);

        /// <summary>
        /// Для Бранча 5.0.* устарело, используем для перемещений Move Managers
        /// </summary>
        void Delete(KIZEntity entity);

        void Recover(KIZEntity entity);

        ICollection<RejectMarkedKizDocument> GetRejectMarkedKizDocument();
        ICollection<RejectKizDocument> GetRejectKizDocuments();
        /// <summary>
        /// Document numbers for the marked and unmarked reject document kinds.
        /// </summary>
        int MarkingRejectDocNum();
        int UnMarkingRejectDocNum();

        void DeleteMarkingRejectDocument(RejectMarkedKizDocument item);

        /// <summary>
        /// Saving takes the positions deleted during editing together with the document; the
        /// unmarking reject save does the same.
        /// </summary>
        void SaveMarkingRejectDocument(RejectMarkedKizDocument item,
            IEnumerable<RejectMarkedKizDocumentPosition> deletedPositions);

        void DeleteUnMarkingRejectDocument(RejectKizDocument item);

        void SaveUnMarkingRejectDocument(RejectKizDocument item, IEnumerable<RejectKizDocumentPosition> deleted);
    }
}
