/*
 * Edit buffer for an outgoing move document. Assigning Item copies the header fields into local
 * properties and wraps each position, so edits touch only these copies. Save writes them back into
 * the document and hands it to IMovesManager, and RefreshData can discard edits by reloading from
 * Item. Deleted positions are found by comparing the document's positions with the wrappers that
 * are not new, and they are passed to the manager separately because they are not removed from
 * Item here. IsLocked and LockDateTime bypass the buffer and read the document directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Applications;

using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.DB.Moves;
using System.Collections.ObjectModel;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.WPF.Managers;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
    public class MoveDocumentDataModel : DataModel, ILockable
    {
        private ObservableCollection<MoveDocumentPositionDataModel> _positions = new ObservableCollection<MoveDocumentPositionDataModel>();
        private MoveDocument _item;
        private bool needSave = true;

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

        private bool _isNew;
        /// <summary>
        /// Save clears this flag after saving.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value)
                    return;

                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        // Сам Item - работающий документ
        public MoveDocument Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;

                _item = value;
                // RefreshData reads the new document's fields, so it expects a non-null Item. It
                // assigns each buffered property through its setter, so every value that differs
                // raises its own notification.
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("LockDateTime");
                RaisePropertyChanged("Item");
                RefreshData();
            }
        }

        private string _moveDocNum;
        /// <summary>
        /// Checked through DataAnnotations; RequiredAttribute reports this message when the number
        /// is null, empty or only whitespace.
        /// </summary>
        [Required(ErrorMessage = "Необходимо ввести номер документа")]
        public string MoveDocNum
        {
            get { return _moveDocNum; }
            set
            {
                if (string.Equals(_moveDocNum, value, StringComparison.Ordinal))
                    return;

                _moveDocNum = value;
                RaisePropertyChanged("MoveDocNum");
            }
        }
        
        private Organization _receiver;
        [Required(ErrorMessage = "Необходимо выбрать получателя")]
        public Organization Receiver
        {
            get { return _receiver; }
            set
            {
                if (_receiver == value)
                    return;

                _receiver = value;
                RaisePropertyChanged("Receiver");
            }
        }

        private TurnoverTypeEnum _turnoverType;
        public TurnoverTypeEnum TurnoverType
        {
            get { return _turnoverType; }
            set
            {
                if (_turnoverType == value)
                    return;

                _turnoverType = value;
                RaisePropertyChanged("TurnoverType");
            }
        }

        private DateTime _createDateTime;
        public DateTime CreateDateTime
        {
            get { return _createDateTime; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind
                // counts as unchanged and is not stored.
                if (Equals(_createDateTime, value))
                    return;

                _createDateTime = value;
                // The derived short-date string is announced together with the date.
                RaisePropertyChanged("CreateDateTimeString");
                RaisePropertyChanged("CreateDateTime");
            }
        }

        private DateTime _moveDocDate;
        public DateTime MoveDocDate
        {
            get { return _moveDocDate; }
            set
            {
                if (Equals(_moveDocDate, value))
                    return;

                _moveDocDate = value;
                RaisePropertyChanged("MoveDocDate");
            }
        }

        private DateTime _moveDate;
        public DateTime MoveDate
        {
            get { return _moveDate; }
            set
            {
                if (Equals(_moveDate, value))
                    return;

                _moveDate = value;
                RaisePropertyChanged("MoveDate");
            }
        }

        public string CreateDateTimeString
        {
            get { return CreateDateTime.ToShortDateString(); }
        }

        // Позиции, которые сейчас отображаются в документе
        public ObservableCollection<MoveDocumentPositionDataModel> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions == value)
                    return;

                _positions = value;
                RaisePropertyChanged("Positions");
            }
        }
        
        // Используется для отметок заблокированных другим пользователем (сервером) для редактирования
        public bool IsLocked
        {
            get { return Item.IsLocked; }
            set
            {
                if (IsLocked == value)
                    return;

                // Writes straight through to Item, unlike the buffered fields, so RefreshData does
                // not undo it.
                Item.IsLocked = value;
                RaisePropertyChanged("IsLocked");
            }
        }

        // Используется для отметок заблокированных другим пользователем (сервером) для редактирования
        public DateTime? LockDateTime
        {
            get { return Item.LockDateTime; }
            set
            {
                if (Equals(LockDateTime, value))
                    return;

                // Reassigning the same value does nothing; any different value throws
                // NotSupportedException, so the lock time only ever comes from the document.
                throw new NotSupportedException();
            }
        }

        // Обновляет внутренние переменные DataModel из документа.
        // Используется для отмены изменений
        private void RefreshData()
        {
            MoveDocNum = Item.MoveDocNum;
            Receiver = Item.Receiver;
            TurnoverType = Item.TurnoverType;
            CreateDateTime = Item.CreateDateTime;
            MoveDocDate = Item.MoveDocDate;
            MoveDate = Item.MoveDate;

            // Перезагружаем все позиции
            _positions.Clear();
            foreach (var position in _item.Positions)
            {
                // Wrappers come from MoveDocumentPositionDataModelFactory, which receives this
                // document as their parent.
                MoveDocumentPositionDataModel posDataModel = MoveDocumentPositionDataModelFactory.Create(this, position);
                _positions.Add(posDataModel);
            }
        }

        // Возвращаем массив удаленных позиций, не добавленных в Item
        private IEnumerable<MovePosition> ApplyChanges()
        {
            // Применяем изменения к документу
            Item.MoveDocNum = MoveDocNum;
            Item.Receiver = Receiver;
            Item.TurnoverType = TurnoverType;
            Item.CreateDateTime = CreateDateTime;
            Item.MoveDate = MoveDate;
            Item.MoveDocDate = MoveDocDate;

            // Получаем удаленные позиции
            var deleted = GetDeletedPositions();

            // Копируем измененые позиции + добавляем новые позиции в документ
            foreach (var position in Positions)
            {
                // Deleted positions are taken above, before any new item is added to
                // Item.Positions. Example: if Item holds A, B and C and the wrappers hold A, C and
                // a new D, the result is {B}; computed after D was added it would be {B, D},
                // because new wrappers are left out of the kept set.
                position.ApplyChanges();
                if (position.IsNew)
                    Item.Positions.Add(position.Item);
            }

            // These positions are still in Item.Positions at this point; ApplyChanges only reports
            // them.
            return deleted;
        }

        // Сохраняем документ
        public void Save()
        {
            var deleted = ApplyChanges();
            var movesManager = ViewModelLocator.Instance.GetInstance<IMovesManager>();

            // Тут создаем и отдаем в базу
            movesManager.SaveDocument(Item, deleted);

            // IsNew is cleared only after SaveDocument returns, so if that call throws, the
            // document stays marked as new.
            if (IsNew)
                IsNew = false;

            // Rebuilds the wrappers from Item, so positions added in this save are wrapped again
            // from the document's own list.
            RefreshData();
        }

        public void Delete(IDatabase database)
        {
            var movesManager = ViewModelLocator.Instance.GetInstance<IMovesManager>();
            // Deletion goes entirely through IMovesManager with the current Item.
            movesManager.DeleteDocument(Item);
        }

        // Список удаленных позиций (они есть в Item, но отсутствуют в DataModel документа)
        public IEnumerable<MovePosition> GetDeletedPositions()
        {
            // ToArray fixes the result, so later additions to Item.Positions do not change it. The
            // result is empty when every document position still has a wrapper that is not new.
            return Item.Positions.Except<MovePosition>(
                            Positions.Where(x => x.IsNew == false).Select(x => x.Item)).ToArray();
        }
    }
}
