/*
 * Binds KIZes to remains and unbinds them, recording each change as paired RemainMovements. A
 * movement is applied through RemainsManager.DoMovement and then added to the RemainMovements set
 * so that the next save stores it. MarkItem writes a marking-minus movement against the remain,
 * sets the KIZ owner, then calls AddToMovementsAndSession. That method adds a marking-plus
 * movement unless one already exists for the KIZ, appends the item to the session, and retries the
 * save while the user agrees. UnMarkItem reverses marking with a minus/plus pair. BindKizFromGism
 * performs the GISM variant of binding and records it in a sync session.
 */
using System;
using System.Linq;
using System.Waf.Applications.Services;
using Alnotor.Core.Tests;
using Alnotor.Infrastructure;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework {
    public class MarkingManager : IMarkingManager {
        /// <summary>
        /// Gives access to the Database and to RemainsManager.
        /// </summary>
        readonly IDatabaseManagerFactory _databaseManagerFactory;
        /// <summary>
        /// Used to ask the user whether a failed save should be retried.
        /// </summary>
        private readonly IMessageService _messageService;

        public MarkingManager(IDatabaseManagerFactory databaseManagerFactory, IMessageService messageService) {
            _databaseManagerFactory = databaseManagerFactory;
            _messageService = messageService;
        }

        /// <summary>
        /// Session, remain and kiz are asserted non-null before anything changes.
        /// </summary>
        public MarkingItem MarkItem(MarkingSession session, Remain remain, KIZEntity kiz, MarkingItemProductType productType = MarkingItemProductType.Undefined) {
            Assert.ThatAgrumentNotNull(() => session);
            Assert.ThatAgrumentNotNull(() => remain);
            Assert.ThatAgrumentNotNull(() => kiz);
            DressModel dressModel = remain.DressModel;
            MarkingItem markingItem = new MarkingItem(kiz, dressModel);
            markingItem.ProductType = productType;
            if(kiz.Owner == null) {
                // With no unmarked units left, one is first added to the remains of the same dress
                // model and store, so there is a unit for the marking-minus movement to take.
                if(remain.UnmarkedCount == 0) {
                    _databaseManagerFactory.RemainsManager.AddToRemains(remain.DressModel, 1, remain.Store);
                }
                RemainMovement moveRemainRecord = RemainMoveHelper.MarkingMinus(remain);
                _databaseManagerFactory.RemainsManager.DoMovement(moveRemainRecord);
                _databaseManagerFactory.Database.RemainMovements.Add(moveRemainRecord);
            }
            else {
                throw new NotImplementedException("Перемаркировка не реализована");
            }
            // Owner is set before AddToMovementsAndSession builds the plus movement from the
            // marking item.
            kiz.Owner = remain;
            AddToMovementsAndSession(session, markingItem);
            return markingItem;
        }

        public void AddToMovementsAndSession(MarkingSession session, MarkingItem markingItem) {
            // Looks for an existing marking-plus movement for this KIZ, recognized by its
            // Description, so that a repeated call does not add a second one.
            var crossingCodesMoving = _databaseManagerFactory.Database.RemainMovements.Where(rm => rm.KIZ == markingItem.KIZEntity && RemainMoveHelper.IsMarkingPlus(rm.Description));
            if((crossingCodesMoving == null || crossingCodesMoving.Count() == 0)) {
                RemainMovement plusRemainMovement = RemainMoveHelper.MarkingPlus(markingItem);
                _databaseManagerFactory.RemainsManager.DoMovement(plusRemainMovement);
                _databaseManagerFactory.Database.RemainMovements.Add(plusRemainMovement);
            }

            session.MarkingItems.Add(markingItem);
            var needToRetrySave = true;
            // Saves until a save succeeds or the user answers no; on no, the method returns
            // without a successful save.
            while(needToRetrySave) {
                if(TrySaveDatabase()) {
                    break;
                }
                Log.Write(string.Format("Маркированная позиция не сохранена. MarkingSession.Id: {0}. КИЗ: {1}", session.Id, markingItem.KIZEntity.SignNum));
                needToRetrySave = _messageService.ShowYesNoQuestion("Возникла ошибка при сохранении в базу данных. Сделать еще одну попытку?");
            }
        }

        /// <summary>
        /// Returns true only when SaveChangeAndRejectInvalidChanges throws nothing; any exception
        /// is logged and swallowed.
        /// </summary>
        private bool TrySaveDatabase() {
            var connectionIsAlive = false;
            try {
                _databaseManagerFactory.Database.SaveChangeAndRejectInvalidChanges();
                connectionIsAlive = true;
            }
            catch(Exception ex) {
                Log.Write("Ошибка во время маркировки при сохранении базы данных", ex);
            }
            return connectionIsAlive;
        }

        public void UnMarkItem(KIZEntity kiz) {
            // A null KIZ, or one without an owner, leaves everything unchanged.
            if(kiz?.Owner == null) {
                return;
            }

            // Both movements are built while Owner is still set; Owner is cleared only afterwards.
            RemainMovement minusRemainMovement = RemainMoveHelper.MarkingRemoveMinus(kiz);
            _databaseManagerFactory.RemainsManager.DoMovement(minusRemainMovement);
            _databaseManagerFactory.Database.RemainMovements.Add(minusRemainMovement);

            RemainMovement plusRemainMovement = RemainMoveHelper.MarkingRemovePlus(kiz);
            _databaseManagerFactory.RemainsManager.DoMovement(plusRemainMovement);
            _databaseManagerFactory.Database.RemainMovements.Add(plusRemainMovement);

            // ToArray copies the matches so they can be removed from the same set while looping.
            foreach(MarkingItem item in _databaseManagerFactory.Database.MarkingItems.Where(x => x.KIZEntity == kiz).ToArray()) {
                _databaseManagerFactory.Database.MarkingItems.Remove(item);
            }
            // The condition is true for both null and false, so the tag fields are kept only for
            // KIZes marked in GISM.
            if(kiz.IsMarkedInGISM != true) {
                kiz.WritedTagId = "";
                kiz.SGTIN96 = "";
            }
            kiz.Owner = null;
            _databaseManagerFactory.Database.SaveChanges();
        }

        /// <summary>
        /// An already owned KIZ returns null and changes nothing; kizSyncSession is not asserted.
        /// </summary>
        public GismStokedMarkedKizSyncItem BindKizFromGism(GismStokedMarkedKizSyncSession kizSyncSession, Remain remain, KIZEntity kiz) {
            Assert.ThatAgrumentNotNull(() => remain);
            Assert.ThatAgrumentNotNull(() => kiz);
            DressModel dressModel = remain.DressModel;
            if(kiz.Owner == null) {
                var syncItem = new GismStokedMarkedKizSyncItem {
                    Kiz = kiz,
                    DressModel = dressModel
                };
                kizSyncSession.SyncItemCollection.Add(syncItem);
                RemainMovement moveRemainRecord = RemainMoveHelper.MarkingFromGismMinus(remain);
                _databaseManagerFactory.RemainsManager.DoMovement(moveRemainRecord);
                _databaseManagerFactory.Database.RemainMovements.Add(moveRemainRecord);
                // Owner is set between the two movements, and the plus movement is built from both
                // the remain and the KIZ.
                kiz.Owner = remain;
                RemainMovement plusRemainMovement = RemainMoveHelper.MarkingFromGismPlus(remain, kiz);
                _databaseManagerFactory.RemainsManager.DoMovement(plusRemainMovement);
                _databaseManagerFactory.Database.RemainMovements.Add(plusRemainMovement);
                // Saved once, with no retry prompt, unlike AddToMovementsAndSession.
                _databaseManagerFactory.Database.SaveChangeAndRejectInvalidChanges();
                return syncItem;
            }
            else {
                return null;
            }

        }

    }
}
