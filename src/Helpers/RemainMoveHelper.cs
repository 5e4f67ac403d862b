/*
 * Builds the stock movement records of marking, un-marking, binding KIZes marked in the state
 * system and moving KIZes between stores. Each method only makes the record; the caller applies
 * it with RemainsManager.DoMovement and adds it to the database.
 */
using System;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    public static class RemainMoveHelper
    {
        private const string MarkingMinusText = "Маркировка (списание немаркированного)";
        private const string MarkingPlusText = "Маркировка";
        private const string MarkingRemoveMinusText = "Отмена маркировки";
        private const string MarkingRemovePlusText = "Отмена маркировки (возврат немаркированного)";
        private const string MarkingFromGismMinusText = "Привязка КИЗ из ГИСМ (списание немаркированного)";
        private const string MarkingFromGismPlusText = "Привязка КИЗ из ГИСМ";
        private const string MoveFromText = "Перемещение со склада";
        private const string MoveToText = "Перемещение на склад";

        /// <summary>
        /// A movement of count units of the remain; with a KIZ it changes the marked units.
        /// </summary>
        public static RemainMovement AddToRemain(DressModel model, Remain remain, int count, KIZEntity kiz, Store store, string description)
        {
            return new RemainMovement
            {
                Date = DateTime.Now,
                DressModel = model,
                Remain = remain,
                Store = store,
                KIZ = kiz,
                Shift = count,
                Description = description
            };
        }

        /// <summary>
        /// The records MarkingPlus and MarkingFromGismPlus make, so that a KIZ is counted as marked
        /// only once.
        /// </summary>
        public static bool IsMarkingPlus(string description)
        {
            return description == MarkingPlusText || description == MarkingFromGismPlusText;
        }

        /// <summary>
        /// One unmarked unit leaves the remain when a KIZ is marked with it.
        /// </summary>
        public static RemainMovement MarkingMinus(Remain remain)
        {
            return AddToRemain(remain.DressModel, remain, -1, null, remain.Store, MarkingMinusText);
        }

        /// <summary>
        /// The marked KIZ comes to the remain it is marked with.
        /// </summary>
        public static RemainMovement MarkingPlus(MarkingItem markingItem)
        {
            var kiz = markingItem.KIZEntity;
            return AddToRemain(markingItem.DressModel, kiz.Owner, 1, kiz, kiz.Owner?.Store, MarkingPlusText);
        }

        /// <summary>
        /// The KIZ leaves its remain when its marking is undone.
        /// </summary>
        public static RemainMovement MarkingRemoveMinus(KIZEntity kiz)
        {
            return AddToRemain(kiz.Owner.DressModel, kiz.Owner, -1, kiz, kiz.Owner.Store, MarkingRemoveMinusText);
        }

        /// <summary>
        /// The unit comes back to the remain unmarked when its marking is undone.
        /// </summary>
        public static RemainMovement MarkingRemovePlus(KIZEntity kiz)
        {
            return AddToRemain(kiz.Owner.DressModel, kiz.Owner, 1, null, kiz.Owner.Store, MarkingRemovePlusText);
        }

        /// <summary>
        /// One unmarked unit leaves the remain when a KIZ marked in the state system is bound to it.
        /// </summary>
        public static RemainMovement MarkingFromGismMinus(Remain remain)
        {
            return AddToRemain(remain.DressModel, remain, -1, null, remain.Store, MarkingFromGismMinusText);
        }

        /// <summary>
        /// The KIZ marked in the state system comes to the remain it is bound to.
        /// </summary>
        public static RemainMovement MarkingFromGismPlus(Remain remain, KIZEntity kiz)
        {
            return AddToRemain(remain.DressModel, remain, 1, kiz, remain.Store, MarkingFromGismPlusText);
        }

        /// <summary>
        /// The KIZ's balance leaves the remain it is in before a move to another store.
        /// </summary>
        public static RemainMovement MoveFromMinus(KIZEntity kiz, int balance)
        {
            return AddToRemain(kiz.Owner.DressModel, kiz.Owner, -balance, kiz, kiz.Owner.Store, MoveFromText);
        }

        /// <summary>
        /// The KIZ's balance comes to the remain of the store it was moved to (already its owner).
        /// </summary>
        public static RemainMovement MoveToPlus(KIZEntity kiz, int balance)
        {
            return AddToRemain(kiz.Owner.DressModel, kiz.Owner, balance, kiz, kiz.Owner.Store, MoveToText);
        }
    }
}
