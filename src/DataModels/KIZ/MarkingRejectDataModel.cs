/*
 * Edit buffer for one RejectMarkedKizDocument. Setting Item copies the document's header fields
 * into local properties and wraps each of its positions in a MarkingRejectPositionDataModel. Edits
 * stay in these copies until Save, which writes them back into Item, works out which positions
 * were removed, hands both to the IKIZManager and then reloads from Item. RollBack only reloads,
 * discarding the copies. IsLocked and LockDateTime read and write Item directly, and Item must be
 * set before most members are used, since they dereference it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.KIZ
{
    public class MarkingRejectDataModel : DataModel, ILockable
    {
        private RejectMarkedKizDocument _item;

        public RejectMarkedKizDocument Item
        {
            get { return _item; }
            set
            {
                // Assigning the same reference does nothing, so re-setting the current document
                // does not discard unsaved edits.
                if (_item == value) return;
                _item = value;
                RaisePropertyChanged("Count");
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("LockDateTime");
                RaisePropertyChanged("Item");

                // RefreshData reads _item.Positions, so Item must not be set to null. Count is
                // raised again afterwards because rebuilding Positions changes it without raising
                // Count.
                RefreshData();
                RaisePropertyChanged("Count");
            }
        }

        /// <summary> Признак нового документа</summary>
        private bool isNew;

        public bool IsNew
        {
            get { return isNew; }
            set
            {
                if (isNew == value) return;
                isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        /// <summary> Номер документа </summary>
        private string docNumber;

        [Required]
        public string DocNumber
        {
            get { return docNumber; }
            set
            {
                if (String.Equals(docNumber, value, StringComparison.Ordinal)) return;
                docNumber = value;
                RaisePropertyChanged("DocNumber");
            }
        }

        /// <summary> Дата создания</summary>
        private DateTime createDateTime;

        public DateTime CreateDateTime
        {
            get { return createDateTime; }
            set
            {
                if (DateTime.Equals(createDateTime, value)) return;
                createDateTime = value;
                // CreateDateTimeString is derived from this value, so its change is announced
                // together with it.
                RaisePropertyChanged("CreateDateTimeString");
                RaisePropertyChanged("CreateDateTime");
            }
        }

        /// <summary> Дата документа</summary>
        private DateTime docDate;

        public DateTime DocDate
        {
            get { return docDate; }
            set
            {
                if (DateTime.Equals(docDate, value)) return;
                docDate = value;
                RaisePropertyChanged("DocDate");
            }
        }

        public string CreateDateTimeString
        {
            get { return CreateDateTime.ToShortDateString(); }
        }

        /// <summary> Позиции в документе</summary>
        private ObservableCollection<MarkingRejectPositionDataModel> positions =
            new ObservableCollection<MarkingRejectPositionDataModel>();

        public ObservableCollection<MarkingRejectPositionDataModel> Positions
        {
            get { return positions; }
            set
            {
                if (positions == value) return;
                positions = value;
                RaisePropertyChanged("Count");
                RaisePropertyChanged("Positions");
            }
        }

        public int Count
        {
            // Zero until a document is set; otherwise the number of position wrappers, including
            // new ones not yet saved.
            get { return Item != null ? Positions.Count : 0; }
        }

        #region ILockable

        public bool IsLocked
        {
            // There is no local copy: the lock state lives on Item, so a change reaches the entity
            // at once and RollBack does not undo it.
            get { return Item.IsLocked; }
            set
            {
                if (IsLocked == value) return;
                Item.IsLocked = value;
                RaisePropertyChanged(() => IsLocked);
                RaisePropertyChanged("IsLocked");
            }
        }

        public DateTime? LockDateTime
        {
            get { return Item.LockDateTime; }
            set
            {
                if (Nullable.Equals(LockDateTime, value)) return;
                Item.LockDateTime = value;
                RaisePropertyChanged("LockDateTime");
            }
        }

        #endregion

        #region Методы PM

        public void Delete()
        {
            // The KIZ values are collected while the positions still exist. Their reject remain
            // movements are cancelled first, and then the document is deleted.
            var kizs = Item.Positions.Select(p => p.Kiz).ToList();
            ViewModelLocator.Instance.GetInstance<IRemainsManager>().CancelRejectRemainMovement(kizs);

            ViewModelLocator.Instance.GetInstance<IKIZManager>().DeleteMarkingRejectDocument(Item);
        }

        public void RollBack()
        {
            RefreshData();
        }

        public void Save()
        {
            // ApplyChanges must come first: it fills Item and returns the removed positions that
            // the manager is given.
            var deletedPositions = ApplyChanges();

            ViewModelLocator.Instance.GetInstance<IKIZManager>().SaveMarkingRejectDocument(Item, deletedPositions);

            if (IsNew) IsNew = false;
            // Reloading after the save rebuilds every wrapper and header copy from Item as it now
            // stands.
            RefreshData();
        }

        #endregion

        #region Сервисные методы

        // Применяем изменения из DataModel в EF объект
        private IEnumerable<RejectMarkedKizDocumentPosition> ApplyChanges()
        {

            Item.DocNumber = DocNumber;
            Item.CreateDateTime = CreateDateTime;
            Item.DocDate = DocDate;

            // удаляем
            var deletedPositions = GetDeletedPositions();
            // Deleted positions are found and removed before new ones are added. A new item put
            // into Item.Positions first would have no non-new wrapper and would be counted as
            // deleted.
            if (deletedPositions != null)
                foreach (var deletedPosition in deletedPositions)
                    Item.Positions.Remove(deletedPosition);

            // изменяем\добавляем строки
            foreach (var position in Positions)
            {
                // Each wrapper writes its own edits into its entity; only new ones are attached to
                // the document.
                position.ApplyChanges();
                if (position.IsNew) Item.Positions.Add(position.Item);
            }

            return deletedPositions;
        }



        // Сброс изменений
        private void RefreshData()
        {
            // The same collection is cleared and refilled rather than replaced, so the Positions
            // property keeps pointing at one object.
            Positions.Clear();
            foreach (var position in _item.Positions)
                Positions.Add(new MarkingRejectPositionDataModel(this) { Item = position });

            // The header setters raise change notifications only when the loaded value differs
            // from the current copy.
            DocDate = Item.DocDate;
            DocNumber = Item.DocNumber;
            CreateDateTime = Item.CreateDateTime;
         
        }

        // Получаем удаленные в коллекции элементы
        public IEnumerable<RejectMarkedKizDocumentPosition> GetDeletedPositions()
        {
            // Returns entity positions not referenced by any non-new wrapper. Example: Item holds
            // P1, P2 and P3 and the user removed P2's wrapper, so the result is [P2]. ToArray
            // fixes the result before ApplyChanges starts removing from Item.Positions, which the
            // lazy Except reads.
            return Item.Positions.Except(Positions.Where(x => x.IsNew == false).Select(x => x.Item)).ToArray();
        }

        #endregion
    }
}
