/*
 * Wraps an incoming move document for the UI and drives its acceptance. Assigning Item raises
 * change notifications and calls RefreshData, which works out the document status and builds one
 * position wrapper per document position, with IsConfirmed preset from whether the position
 * already has a signs document. The user then toggles IsConfirmed on those wrappers. Save writes
 * the confirmed set into a signs document and its linked commit document, while Reject adds a
 * cancel document and removes the earlier signs and commit documents. Both actions return null
 * once the status is no longer NEW, and both persist through the IDatabase taken from
 * ViewModelLocator.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System;

using Alnotor.RFID.KIZ.DB;

using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.DB.Helpers;
using System.Collections.Generic;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
    public class IncomingMoveDocumentDataModel : DataModel
    {
        private DB.MoveCommits.IncomingMoveDocument _item;
        /// <summary>
        /// Set only in RefreshData, which runs only when Item is reassigned, so the status is not
        /// recomputed after Save or Reject.
        /// </summary>
        private IncomingDocumentStatus _status;
        private ObservableCollection<IncomingMoveDocumentPositionDataModel> _positions = new ObservableCollection<IncomingMoveDocumentPositionDataModel>();
        private bool needSave = true;

        public IncomingMoveDocumentDataModel(DB.MoveCommits.IncomingMoveDocument item)
        {
            // Goes through the property setter so the notifications and RefreshData run; a null
            // item equals the initial null field, returns early and leaves Positions empty.
            this.Item = item;
        }

        public DB.MoveCommits.IncomingMoveDocument Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;

                _item = value;
                // Every property derived from the document is announced before RefreshData
                // rebuilds Positions and the status.
                RaisePropertyChanged("Document");
                RaisePropertyChanged("TurnoverType");
                RaisePropertyChanged("Sender");
                RaisePropertyChanged("SenderFullName");
                RaisePropertyChanged("CreateDateTimeString");
                RaisePropertyChanged("MoveDate");
                RaisePropertyChanged("MoveDocNum");
                RaisePropertyChanged("MoveDocDate");
                RaisePropertyChanged("RowCount");
                RaisePropertyChanged("CancelDocument");
                RaisePropertyChanged("SignDocument");
                RaisePropertyChanged("CommitDocument");
                RaisePropertyChanged("Item");
                RefreshData();
            }
        }

        public IDocument Document
        {
            get { return _item; }
        }

        // Позиции, которые сейчас отображаются в документе
        public ObservableCollection<IncomingMoveDocumentPositionDataModel> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions == value)
                    return;

                _positions = value;
                RaisePropertyChanged("ConfirmedRowCount");
                RaisePropertyChanged("Positions");
            }
        }

        public TurnoverTypeEnum TurnoverType
        {
            get { return _item.TurnoverType; }
        }
        public Organization Sender
        {
            get { return _item.Sender; }
        }
        public string SenderFullName
        {
            get { return _item.Sender?.FullName; }
        }
        public string CreateDateTimeString
        {
            get { return _item.CreateDateTime.ToShortDateString(); }
        }

        public DateTime MoveDate
        {
            get { return Item.MoveDate; }
        }
        public string MoveDocNum
        {
            get { return Item.MoveDocNum; }
        }
        public DateTime MoveDocDate
        {
            get { return Item.MoveDocDate; }
        }

        public int RowCount
        {
            get { return Item.RowCount; }
        }
        public int ConfirmedRowCount
        {
            // Counts the wrappers' current flags, so it reflects toggles not yet saved rather than
            // the stored signs documents.
            get { return Positions.Count(x => x.IsConfirmed); }
        }

        public bool IsLocked
        {
            // Any status other than NEW (PARTIALLY, DONE or CANCELED) locks the document, and Save
            // and Reject then return null.
            get { return Status != IncomingDocumentStatus.NEW; }
        }
        public IncomingDocumentStatus Status
        {
            get { return _status; }
        }

        public MoveOrderCommitDocument Save()
        {
            if (this.IsLocked)
                return null;

            var db = ViewModelLocator.Instance.GetInstance<IDatabase>();

            // Соберем список всех товаров с отметками
            var confirmedPositions = _positions.Where(x => x.IsConfirmed).Select(x => x.Item);

            // Ищем документ с отметками, используем его, если есть...
            var signs = _positions.Where(x => x.Item.MoveCommitSignsDocument != null).Select(x => x.Item.MoveCommitSignsDocument).FirstOrDefault();

            MoveOrderCommitDocument moveOrderCommit;
            if (signs == null)
            {
                // Создаем новые документы
                signs = new MoveCommitSignsDocument(_item);
                // The else branch reaches the commit document through signs.Next, so it is
                // expected to be the one linked to the signs document here.
                moveOrderCommit = new MoveOrderCommitDocument(_item, signs);

                db.MoveCommitSignsDocuments.Add(signs);
                db.MoveOrderCommitDocuments.Add(moveOrderCommit);
            }
            else
                // Если есть, то тот, который дальше в цепочке
                moveOrderCommit = signs.Next;

            // Both lists are cleared and refilled rather than merged, so positions unconfirmed
            // since the last save drop out of the signs and commit documents.
            signs.Positions.Clear();
            foreach (var position in confirmedPositions)
                signs.Positions.Add(position);

            moveOrderCommit.Positions.Clear();
            foreach (var position in confirmedPositions)
                moveOrderCommit.Positions.Add(position);

            // One SaveChanges persists any new documents and both position lists together.
            db.SaveChanges();
            return moveOrderCommit;
        }

        // Отказ от товара
        public MoveOrderCancelDocument Reject()
        {
            if (this.IsLocked)
                return null;

            // Отказываемся от всего документа

            var cancelDocument = new MoveOrderCancelDocument(_item);

            var db = ViewModelLocator.Instance.GetInstance<IDatabase>();
            db.MoveOrderCancelDocuments.Add(cancelDocument);

            // Удаляем созданные ранее документы
            foreach (var x in db.MoveCommitSignsDocuments.Where(x => x.Parent == _item).ToArray())
            {
                x.Positions.Clear();
                db.MoveCommitSignsDocuments.Remove(x);
            }

            // Удаляем принятые ранее документы
            foreach (var x in db.MoveOrderCommitDocuments.Where(x => x.Parent == _item).ToArray())
            {
                x.Positions.Clear();
                db.MoveOrderCommitDocuments.Remove(x);
            }

            // The document's own collections are emptied as well, so SignDocument and
            // CommitDocument return null afterwards.
            _item.MoveCommitSignsDocuments.Clear();
            _item.MoveOrderCommitDocuments.Clear();
            db.SaveChanges();

            return cancelDocument;
        }

        public MarkirovkaExchangeDocument CancelDocument
        {
            // Each of these three takes the last related document of its kind and returns its
            // LastExchangeDocument, or null when there is none.
            get { return _item.MoveOrderCancelDocuments.LastOrDefault()?.LastExchangeDocument; }
        }

        public MarkirovkaExchangeDocument SignDocument
        {
            get { return _item.MoveCommitSignsDocuments.LastOrDefault()?.LastExchangeDocument; }
        }

        public MarkirovkaExchangeDocument CommitDocument
        {
            get { return _item.MoveOrderCommitDocuments.LastOrDefault()?.LastExchangeDocument; }
        }

        public bool NeedSave
        {
            get { return needSave; }
            set
            {
                if (needSave == value)
                    return;

                needSave = value;
                RaisePropertyChanged("NeedSave");
            }
        }

        /// <summary>
        /// Example: with 5 positions, 3 of whose signs documents DocumentsHelper.CanEditDocument
        /// reports as not editable, the count is 3 &lt; 5 and the status is PARTIALLY; with all 5
        /// it is DONE; with 0 it stays NEW, even if other positions have signs documents that are
        /// still editable.
        /// </summary>
        private void RefreshData()
        {
            // Определяем статус документа
            _status = IncomingDocumentStatus.NEW;

            _positions.Clear();
            // Документ отменен
            if (_item.MoveOrderCancelDocuments.FirstOrDefault() != null)
            {
                // Any cancel document makes the status CANCELED without looking at the positions.
                _status = IncomingDocumentStatus.CANCELED;
            }
            else
            {
                // Подтвержденные позиции
                var confirmedPositions = _item.Positions.Count(x => x.MoveCommitSignsDocument != null && DocumentsHelper.CanEditDocument(x.MoveCommitSignsDocument) == false);
                if (confirmedPositions > 0)
                    _status = confirmedPositions < _item.Positions.Count ? IncomingDocumentStatus.PARTIALLY : IncomingDocumentStatus.DONE;
            }

            // Перезагружаем все позиции
            foreach (var position in _item.Positions)
                _positions.Add(new IncomingMoveDocumentPositionDataModel(this)
                {
                    Item = position,
                    IsConfirmed = position.MoveCommitSignsDocument != null
                });

            // Status has no notification of its own; only IsLocked is announced, after the new
            // status is set.
            RaisePropertyChanged(() => IsLocked);
        }
    }
}
