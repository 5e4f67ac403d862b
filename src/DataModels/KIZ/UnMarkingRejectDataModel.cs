/*
 * Edit buffer for one RejectKizDocument. It keeps local copies of the document number, creation
 * date, reject comment and EmitId, plus an UnMarkingRejectPositionDataModel wrapper for each
 * position. Setting Item loads these copies through RefreshData. Save writes them back with
 * ApplyChanges, passes the document and the positions removed from it to the IKIZManager and
 * reloads, while RollBack only reloads. IsLocked and LockDateTime bypass the copies and go
 * straight to Item, and Delete passes only the document to the manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.KIZ
{
    public class UnMarkingRejectDataModel : DataModel, ILockable
    {
        private RejectKizDocument _item;

        public RejectKizDocument Item
        {
            get { return _item; }
            set
            {
                // Assigning the same reference is ignored, so unsaved edits survive re-setting the
                // current document.
                if (_item == value) return;
                _item = value;
                RaisePropertyChanged("Count");
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("LockDateTime");
                RaisePropertyChanged("Item");
                // RefreshData dereferences _item, so Item must not be null here. Count is raised
                // once more after the rebuild, because the refilled Positions collection does not
                // raise it.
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
                // The short-date text depends on this value, so it is announced as changed as
                // well.
                RaisePropertyChanged("CreateDateTimeString");
                RaisePropertyChanged("CreateDateTime");
            }
        }


        public string CreateDateTimeString
        {
            get { return CreateDateTime.ToShortDateString(); }
        }


        /// <summary>Причина брака, указанная в документе</summary>
        private string rejectComment;

        public string RejectComment
        {
            get { return rejectComment; }
            set
            {
                if (String.Equals(rejectComment, value, StringComparison.Ordinal)) return;
                rejectComment = value;
                RaisePropertyChanged("RejectComment");
            }
        }

        /// <summary> Позиции в документе</summary>
        private ObservableCollection<UnMarkingRejectPositionDataModel> positions =
            new ObservableCollection<UnMarkingRejectPositionDataModel>();

        public ObservableCollection<UnMarkingRejectPositionDataModel> Positions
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
            // Zero until a document is set; otherwise it counts every wrapper, new ones included.
            get { return Item != null ? Positions.Count : 0; }
        }

        private int? emitId;

        public int? EmitId
        {
            get { return emitId; }
            set
            {
                // Null equals null here, so reloading a document without an EmitId raises no
                // notification.
                if (Nullable.Equals(emitId, value)) return;
                emitId = value;
                RaisePropertyChanged("EmitId");
            }
        }

        #region ILockable

        public bool IsLocked
        {
            // Reads and writes Item directly, so a lock change is not part of the edit buffer and
            // RollBack leaves it in place.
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
            // Only the document is handed over; no remains step runs before the delete.
            ViewModelLocator.Instance.GetInstance<IKIZManager>().DeleteUnMarkingRejectDocument(Item);
        }

        public void RollBack()
        {
            RefreshData();
        }

        public void Save()
        {
            // ApplyChanges runs first: the entity must hold the edits, and the removed positions
            // must be known before the manager saves.
            var deletedPositions = ApplyChanges();

            ViewModelLocator.Instance.GetInstance<IKIZManager>().SaveUnMarkingRejectDocument(Item, deletedPositions);

            if (IsNew) IsNew = false;
            // The reload rebuilds wrappers and header copies from the saved state of Item.
            RefreshData();
        }

        #endregion

        #region Сервисные методы

        // Применяем изменения из DataModel в EF объект
        private IEnumerable<RejectKizDocumentPosition> ApplyChanges()
        {

            // Every header copy, EmitId included, is written back on each save, whether or not it
            // was edited.
            Item.DocNumber = DocNumber;
            Item.CreateDateTime = CreateDateTime;
            Item.RejectComment = RejectComment;
            Item.EmitId = EmitId;
          
            // удаляем
            var deletedPositions = GetDeletedPositions();
            // Removal happens before any new item is attached; otherwise new items, which have no
            // non-new wrapper, would be counted as deleted.
            if (deletedPositions != null)
                foreach (var deletedPosition in deletedPositions)
                    Item.Positions.Remove(deletedPosition);

            // изменяем\добавляем строки
            foreach (var position in Positions)
            {
                // Each wrapper first writes its own edits into its entity; only wrappers flagged
                // new add their entity to the document.
                position.ApplyChanges();
                if (position.IsNew) Item.Positions.Add(position.Item);
            }

            return deletedPositions;
        }



        // Сброс изменений
        private void RefreshData()
        {
            // Wrappers are rebuilt rather than reset, so any position added but not saved is
            // dropped. The document's order comes first, as the positions are checked against it.
            EmitId = Item.EmitId;
            // The existing collection is emptied and refilled rather than replaced, so bindings to
            // Positions keep the same object.
            Positions.Clear();
            foreach (var position in _item.Positions)
                Positions.Add(new UnMarkingRejectPositionDataModel(this) { Item = position });

            RejectComment = Item.RejectComment;
            DocNumber = Item.DocNumber;
            CreateDateTime = Item.CreateDateTime;
        }

        // Получаем удаленные в коллекции элементы
        public IEnumerable<RejectKizDocumentPosition> GetDeletedPositions()
        {
            // Example: Item holds P1 and P2, and only P1 still has a non-new wrapper, so the
            // result is [P2]. ToArray takes the result before ApplyChanges removes from the
            // collection that the lazy Except reads.
            return Item.Positions.Except(Positions.Where(x => x.IsNew == false).Select(x => x.Item)).ToArray();
        }

        #endregion
    }
}
