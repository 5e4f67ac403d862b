/*
 * Provides KIZ entity queries and persistence of the two kinds of reject document over the
 * database that the factory supplies, read from the factory on every call. The sale lists keep
 * KIZes whose owning remain has a positive MarkedCount and whose Shift values, summed over the
 * dress model's RemainMovements for that KIZ, are positive. Delete and Recover only flip IsHide,
 * save, and refresh FilteredKIZEntities. Saving a reject document hides the KIZes of its
 * positions; deleting the document, or one of its positions, unhides them. New document numbers
 * come from the largest existing Id.
 */
using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework {
    public class KIZManager : IKIZManager {
        /// <summary>
        /// Only the factory is stored, so each member reads the factory's current Database when it
        /// runs.
        /// </summary>
        private readonly IDatabaseManagerFactory _databaseManagerFactory;

        public KIZManager(IDatabaseManagerFactory databaseManagerFactory) {
            _databaseManagerFactory = databaseManagerFactory;
        }

        public System.Collections.Generic.ICollection<KIZEntity> KIZList {
            get { return _databaseManagerFactory.Database.KIZEntities; }
        }

        public System.Collections.Generic.ICollection<KIZEntity> FilteredKIZList {
            get { return _databaseManagerFactory.Database.FilteredKIZEntities; }
        }

        public System.Collections.Generic.IEnumerable<KIZEntity> KIZListForSale(Store store) {
            // The query is deferred and runs when enumerated. For example, movements for one KIZ
            // with Shift +1 and -1 sum to 0, so that KIZ is excluded; a single +1 keeps it.
            return (from kiz in this.KIZList
                    where kiz.Owner != null && kiz.Owner.Store == store && kiz.Owner.MarkedCount > 0 && kiz.Owner.DressModel.RemainMovements.Where(rm => rm.KIZ == kiz).Sum(t => t.Shift) > 0
                    select kiz);
        }
        public System.Collections.Generic.IEnumerable<KIZEntity> KIZListForSale() {
            // Uses the whole KIZList with no store condition.
            return KIZListForSale(this.KIZList);
        }

        public System.Collections.Generic.IEnumerable<KIZEntity> KIZListForSale(System.Collections.Generic.ICollection<KIZEntity> kizCollection) {
            // A null collection yields an empty list, never null.
            if(kizCollection != null) {
                return (from kiz in kizCollection
                    where kiz.Owner != null && kiz.Owner.MarkedCount > 0 && kiz.Owner.DressModel.RemainMovements.Where(rm => rm.KIZ == kiz).Sum(t => t.Shift) > 0
                    select kiz);
            }
            System.Collections.Generic.IEnumerable<KIZEntity> ret = new System.Collections.Generic.List<KIZEntity>();
            return ret;
        }

        /// <summary>
        /// Returns an empty list when the remain is null, has no marked units, or has a null KIZes
        /// collection.
        /// </summary>
        public System.Collections.Generic.IEnumerable<KIZEntity> KIZListForSale(Remain remain) {
            System.Collections.Generic.IEnumerable<KIZEntity> ret = new System.Collections.Generic.List<KIZEntity>();

            if(remain != null && remain.MarkedCount > 0 && remain.KIZes != null) {
                // Filters only on the positive Shift sum, using the given remain's DressModel;
                // Owner is not checked here.
                ret = remain.KIZes.Where(x => remain.DressModel.RemainMovements.Where(rm => rm.KIZ == x).Sum(t => t.Shift) > 0);
            }

            return ret;
        }

        public System.Collections.Generic.IEnumerable<KIZEntity> UnmarkedKIZList {
            // Reads the unfiltered KIZEntities, so hidden KIZes are included. Unmarked means no
            // Owner and IsMarkedInGISM either null or false.
            get { return _databaseManagerFactory.Database.KIZEntities.Where(x => x.Owner == null && (x.IsMarkedInGISM == null || !x.IsMarkedInGISM.Value)); }
        }

        /// <summary>
        /// Soft delete: the row stays and only IsHide is set, then FilteredKIZEntities is refreshed
        /// after the save.
        /// </summary>
        public void Delete(KIZEntity entity) {
            var db = _databaseManagerFactory.Database;
            entity.IsHide = true;
            db.SaveChanges();
            db.FilteredKIZEntities.Refresh();
        }

        public void Recover(KIZEntity entity) {
            var db = _databaseManagerFactory.Database;
            entity.IsHide = false;
            db.SaveChanges();
            db.FilteredKIZEntities.Refresh();
        }

        public System.Collections.Generic.ICollection<DB.KIZ.RejectMarkedKizDocument> GetRejectMarkedKizDocument() {
            return _databaseManagerFactory.Database.RejectMarkedKizDocuments;
        }

        public System.Collections.Generic.ICollection<DB.KIZ.RejectKizDocument> GetRejectKizDocuments() {
            return _databaseManagerFactory.Database.RejectKizDocuments;
        }

        public int MarkingRejectDocNum() {
            // The next number is the largest Id plus one, so gaps are never reused. For example,
            // Ids 1, 2, 5 give 6, and an empty set gives 1.
            return _databaseManagerFactory.Database.RejectMarkedKizDocuments.Count == 0 ? 1 : _databaseManagerFactory.Database.RejectMarkedKizDocuments.Max(x => x.Id) + 1;
        }

        public int UnMarkingRejectDocNum() {
            return _databaseManagerFactory.Database.RejectKizDocuments.Count == 0 ? 1 : _databaseManagerFactory.Database.RejectKizDocuments.Max(x => x.Id) + 1;
        }

        public void DeleteMarkingRejectDocument(DB.KIZ.RejectMarkedKizDocument item) {
            // ToList copies the positions so they can be removed from the set while looping; each
            // position's KIZ is unhidden.
            foreach(var pos in item.Positions.ToList()) {
                pos.Kiz.IsHide = false;
                _databaseManagerFactory.Database.RejectMarkedKizDocumentPositions.Remove(pos);
            }
            item.Positions.Clear();
            _databaseManagerFactory.Database.RejectMarkedKizDocuments.Remove(item);
            _databaseManagerFactory.Database.SaveChanges();
        }

        public void SaveMarkingRejectDocument(DB.KIZ.RejectMarkedKizDocument item, System.Collections.Generic.IEnumerable<DB.KIZ.RejectMarkedKizDocumentPosition> deletedPositions) {
            // Positions are copied to a list before the loops; the Contains check lets the method
            // serve both new and already stored documents.
            var itemPositions = item.Positions.ToList();
            if(!_databaseManagerFactory.Database.RejectMarkedKizDocuments.Contains(item)) {
                _databaseManagerFactory.Database.RejectMarkedKizDocuments.Add(item);
            }
            if(deletedPositions != null) {
                // Each deleted position leaves the document and the position set, and its KIZ, if
                // any, is unhidden.
                foreach(var position in deletedPositions) {
                    item.Positions.Remove(position);
                    if(position.Kiz != null) {
                        position.Kiz.IsHide = false;
                    }
                    _databaseManagerFactory.Database.RejectMarkedKizDocumentPositions.Remove(position);
                }
            }
            // The KIZ of each position in the copied list is hidden, and all changes are committed
            // in one SaveChanges call.
            foreach(var position in itemPositions) {
                if(position.Kiz != null) {
                    position.Kiz.IsHide = true;
                }
            }
            _databaseManagerFactory.Database.SaveChanges();
        }

        public void DeleteUnMarkingRejectDocument(DB.KIZ.RejectKizDocument item) {
            // Mirrors DeleteMarkingRejectDocument for unmarking reject documents.
            foreach(var pos in item.Positions.ToList()) {
                pos.Kiz.IsHide = false;
                _databaseManagerFactory.Database.RejectKizDocumentPositions.Remove(pos);
            }
            item.Positions.Clear();
            _databaseManagerFactory.Database.RejectKizDocuments.Remove(item);
            _databaseManagerFactory.Database.SaveChanges();
        }

        public void SaveUnMarkingRejectDocument(DB.KIZ.RejectKizDocument item, System.Collections.Generic.IEnumerable<DB.KIZ.RejectKizDocumentPosition> deletedPositions) {
            // Mirrors SaveMarkingRejectDocument, using the unmarking document and position sets.
            var itemPositions = item.Positions.ToList();
            if(!_databaseManagerFactory.Database.RejectKizDocuments.Contains(item)) {
                _databaseManagerFactory.Database.RejectKizDocuments.Add(item);
            }
            if(deletedPositions != null) {
                foreach(var position in deletedPositions) {
                    item.Positions.Remove(position);
                    if(position.Kiz != null) {
                        position.Kiz.IsHide = false;
                    }
                    _databaseManagerFactory.Database.RejectKizDocumentPositions.Remove(position);
                }
            }
            foreach(var position in itemPositions) {
                if(position.Kiz != null) {
                    position.Kiz.IsHide = true;
                }
            }
            _databaseManagerFactory.Database.SaveChanges();
        }

        public System.Collections.Generic.IEnumerable<KIZEntity> GetUnmarkedKIZList(bool isMarkingRest) {
            // The source set depends on the ShowHided setting: all KIZEntities when it is on,
            // otherwise FilteredKIZEntities.
            System.Collections.Generic.ICollection<KIZEntity> showedKIZCollection = null;
            if(Core.ConfigBase<KIZSettings>.Instance.ShowHided) {
                showedKIZCollection = _databaseManagerFactory.Database.KIZEntities;
            }
            else {
                showedKIZCollection = _databaseManagerFactory.Database.FilteredKIZEntities;
            }
            var result = showedKIZCollection.Where(x => x.Owner == null && (x.IsMarkedInGISM == null || !x.IsMarkedInGISM.Value));
            return result;
        }

        public System.Collections.Generic.IEnumerable<KIZEntity> GetUnifyKIZList() {
            // Keeps only unmarked KIZes with IsUnify set, from the same source chosen by the
            // ShowHided setting.
            return GetUnmarkedKIZList(false).Where(x => x.IsUnify);
        }

        public Alnotor.RFID.KIZ.DB.KIZEntity GetKIZBySignNum(string signNum) {
            // Returns the first KIZ with a matching SignNum, or null when none matches.
            return _databaseManagerFactory.Database.KIZEntities.FirstOrDefault(x => x.SignNum == signNum);
        }
    }
}
