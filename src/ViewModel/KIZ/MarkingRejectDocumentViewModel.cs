/*
 * Drives the edit screen for a document that writes off marked items, and records which positions
 * were added or removed during the session so that remains movements are applied only on save.
 * AddPosition and DeletePosition change the bound document's Positions and record each change in
 * one of two pending lists. SaveDocument and SaveAndSendDocument first run the parent's
 * validation, then RejectMovement passes the pending lists to the remains manager and clears them.
 * CancelDocument rolls back a saved document, drops the pending lists and returns to the previous
 * frame. IsValid and RefreshData share a lock, so validation with saving and rollback do not
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.DataModels.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;

using Application = System.Windows.Application;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.KIZ
{
    public class MarkingRejectDocumentViewModel : ViewModelBase<IMarkingRejectDocumentView>, IFrameDataViewModel
    {
        private bool _isDataValid;
        private ICommand _saveCommand;
        private ICommand _saveAndSendCommand;
        private ICommand _cancelCommand;
        private ICommand _addPositionCommand;
        private ICommand _addKiz;
        private ICommand _deleteCommand;
        private MarkingRejectDataModel _documentViewModel;
        private MarkingRejectViewModel _parent;
        /// <summary>
        /// Taken by both RefreshData and IsValid, so a rollback and a validate-then-save never run
        /// at the same time on this instance.
        /// </summary>
        private readonly object _lockObject = new object();
        private Managers.IRemainsManager _remainsManager;
        /// <summary>
        /// Positions created in this session whose KIZ has not yet been written off on remains. The
        /// list is created on the first add and set to null after a save or a cancel.
        /// </summary>
        private List<RejectMarkedKizDocumentPosition> _addedPositionList;
        /// <summary>
        /// KIZ entities taken out of the document whose write-off must be cancelled on remains at
        /// the next save.
        /// </summary>
        private List<KIZEntity> _deletedPositionList;

        public MarkingRejectDocumentViewModel(IMarkingRejectDocumentView view, Managers.IRemainsManager remainsManager)
            : base(view)
        {
            _remainsManager = remainsManager;
            // Every command that changes the document uses the same CanEditDocument check as
            // IsDocumentEditable. CancelCommand and AddKiz are built without a can-execute
            // condition.
            SaveCommand = new RelayCommand(SaveDocument, () => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
            SaveAndSendCommand = new RelayCommand(SaveAndSendDocument, () => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
            CancelCommand = new RelayCommand(CancelDocument);
            AddPositionCommand = new RelayCommand(AddPosition, () => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
            AddKiz = new RelayCommand<MarkingRejectPositionDataModel>(AddKizToRow);
            DeleteCommand = new RelayCommand<MarkingRejectPositionDataModel>(DeletePosition, p => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
        }

        public bool IsDocumentEditable => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item);

        /// <summary>
        /// Collects the KIZ of the current rows and of the rows the data model reports as deleted,
        /// and passes both to the selection dialog. Both arrays are built before BeginInvoke queues
        /// the dialog on the UI dispatcher, so they reflect the rows at the moment the command ran.
        /// </summary>
        private void AddKizToRow(MarkingRejectPositionDataModel obj)
        {
            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();
            var kz = DocumentViewModel.Positions.Select(x => x.Kiz).ToArray();
            var deletedKiz = DocumentViewModel.GetDeletedPositions().Select(x => x.Kiz).ToArray();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                selectDialog.ShowDialogForMarked(ViewCore, kz, deletedKiz);
                // When SelectedKiz is null, the row keeps its current KIZString.
                if (selectDialog.SelectedKiz != null)
                {
                    obj.KIZString = selectDialog.SelectedKiz.SignNum;
                }
            }));
        }

        private void AddPosition()
        {
            // IsNew lets DeletePosition later remove this row without a question and without the
            // editability check.
            var obj = new MarkingRejectPositionDataModel(DocumentViewModel) { Item = new RejectMarkedKizDocumentPosition(), IsNew = true };
            DocumentViewModel.Positions.Add(obj);
            try
            {
                if (_addedPositionList == null)
                {
                    _addedPositionList = new List<RejectMarkedKizDocumentPosition>();
                }
                _addedPositionList.Add(obj.Item);
            }
            catch (Exception exc)
            {
                // If tracking fails, the row stays in Positions but its KIZ is not queued for a
                // write-off.
                Log.Write("Ошибка учета добавленных КИЗ в списание", exc);
            }
        }

        private void DeletePosition(MarkingRejectPositionDataModel position)
        {
            // Only rows that were already saved are refused once the document can no longer be
            // edited. New rows can still be removed.
            if (!position.IsNew && !IsDocumentEditable)
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, "Невозможно удалить позицию, т.к. документ был отправлен в систему «Маркировка»!");
                return;
            }

            // New rows are removed at once. Saved rows need a Yes answer, and a No leaves
            // Positions and both lists unchanged.
            if (position.IsNew || ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "Удалить позицию?"))
            {
                DocumentViewModel.Positions.Remove(position);
                try
                {
                    if (_deletedPositionList == null)
                    {
                        _deletedPositionList = new List<KIZEntity>();
                    }
                    // A row added in this session was never written off, so it is only dropped
                    // from the added list.
                    if (position.IsNew && _addedPositionList != null && _addedPositionList.Remove(position.Item))
                    {
                        return;
                    }
                    // Saved rows, and new rows not found in the added list, queue their KIZ so
                    // that RejectMovement cancels its write-off. For example, a row that is added
                    // and then deleted before a save ends up in neither list, so no remains call
                    // is made for it.
                    _deletedPositionList.Add(position.Item.Kiz);
                }
                catch (Exception exc)
                {
                    Log.Write("Ошибка учета удаленых КИЗ из списания", exc);
                }
            }
        }

        /// <summary>
        /// Combined with each row's own check in IsValid. The setter raises a change notification
        /// only when the value really changes.
        /// </summary>
        public bool IsDataValid
        {
            get { return _isDataValid; }
            set
            {
                if (_isDataValid == value)
                {
                    return;
                }
                _isDataValid = value;
                RaisePropertyChanged("IsDataValid");
                RaisePropertyChanged(() => IsDataValid);
            }
        }
            

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (_saveCommand == value)
                {
                    return;
                }
                _saveCommand = value; 
                RaisePropertyChanged("SaveCommand");
            }
        }

        public ICommand SaveAndSendCommand
        {
            get { return _saveAndSendCommand; }
            set
            {
                if (_saveAndSendCommand == value)
                {
                    return;
                }
                _saveAndSendCommand = value; 
                RaisePropertyChanged("SaveAndSendCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                {
                    return;
                }
                _cancelCommand = value; 
                RaisePropertyChanged("CancelCommand");
            }
        }

        public ICommand AddPositionCommand
        {
            get { return _addPositionCommand; }
            set
            {
                if (_addPositionCommand == value)
                {
                    return;
                }
                _addPositionCommand = value; 
                RaisePropertyChanged("AddPositionCommand");
            }
        }
               

        public ICommand AddKiz
        {
            get { return _addKiz; }
            set
            {
                if (_addKiz == value)
                {
                    return;
                }
                _addKiz = value; 
                RaisePropertyChanged("AddKiz");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (_deleteCommand == value)
                {
                    return;
                }
                _deleteCommand = value; 
                RaisePropertyChanged("DeleteCommand");
            }
        }

        /// <summary>
        /// Also raises IsDocumentEditable, because that value is derived from the bound document's
        /// Item.
        /// </summary>
        public MarkingRejectDataModel DocumentViewModel
        {
            get { return _documentViewModel; }
            set
            {
                if (_documentViewModel == value)
                {
                    return;
                }
                _documentViewModel = value; 
                RaisePropertyChanged("IsDocumentEditable");
                RaisePropertyChanged("DocumentViewModel");
            }
        }

        public MarkingRejectViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent = value; 
                RaisePropertyChanged("Parent");
            }
        }

        /// <summary>
        /// For a saved document, the rollback and the dropped pending lists mean none of this
        /// session's additions or deletions reach remains. A new document is not rolled back. In
        /// both cases the grandparent's active item and menu selection go back to PreviousItem.
        /// </summary>
        private void CancelDocument()
        {
            if (!DocumentViewModel.IsNew)
            {
                DocumentViewModel.RollBack();
                _addedPositionList = null;
                _deletedPositionList = null;
            }
            Parent.Parent.MenuFavoriteItem.Select(Parent.Parent.PreviousItem);
            Parent.Parent.ActiveItem = Parent.Parent.PreviousItem;
        }

        /// <summary>
        /// On a successful check, remains are updated first. Then a frame is created, titled with
        /// the document number and the short creation date, with a key of "M" plus Id (Id 42 gives
        /// "M42"). It is selected in the menu, and then the active item and the menu selection are
        /// moved to PreviousItem.
        /// </summary>
        private void SaveDocument()
        {
            if (Parent.Parent.CheckData())
            {
                RejectMovement();

                Parent.Parent.MenuFavoriteItem.Select(
                    Parent.CreateDocumentFrame(
                        DocumentViewModel.Item.DocNumber + " - " +
                        DocumentViewModel.Item.CreateDateTime.ToShortDateString(),
                        "M" + DocumentViewModel.Item.Id, DocumentViewModel));
                Parent.Parent.ActiveItem = Parent.Parent.PreviousItem;

                Parent.Parent.MenuFavoriteItem.Select(Parent.Parent.ActiveItem);

                return;
            }
            // When the check fails, only the warning is shown, and the pending lists are kept for
            // a later save.
            ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
            return;
        }

        /// <summary>
        /// Applies the same remains step as SaveDocument, then passes Item to the exchange service.
        /// The frame and menu selection are not changed here.
        /// </summary>
        private void SaveAndSendDocument()
        {
            if (Parent.Parent.CheckData())
            {
                RejectMovement();

                ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>()
                    .SendDocument(DocumentViewModel.Item);
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
            }
        }

        /// <summary>
        /// Cancellations go first, with the whole deleted list in one call, followed by one
        /// RejectRemainMovement call per added KIZ. Each list is set to null after it is processed,
        /// so a second save does not repeat the movement.
        /// </summary>
        private void RejectMovement()
        {
            try
            {
                if (_deletedPositionList != null)
                {
                    _remainsManager.CancelRejectRemainMovement(_deletedPositionList);
                    _deletedPositionList.Clear();
                    _deletedPositionList = null;
                }

                if (_addedPositionList != null)
                {
                    foreach (var kiz in _addedPositionList.Select(x => x.Kiz))
                    {
                        _remainsManager.RejectRemainMovement(kiz);
                    }
                    _addedPositionList.Clear();
                    _addedPositionList = null;
                }
            }
            catch (Exception exc)
            {
                // If an exception is thrown, any list not yet cleared stays non-null, and the next
                // save passes it to the remains manager again.
                Log.Write("Ошибка учета на остатках добавленных/удаленных КИЗ в списании", exc);
            }
        }

        /// <summary>
        /// Restores the document to its stored state under the lock, then raises a notification so
        /// bindings read DocumentViewModel again.
        /// </summary>
        public void RefreshData()
        {
            lock (_lockObject)
            {
                DocumentViewModel.RollBack();
                RaisePropertyChanged(() => DocumentViewModel);
            }
        }

        /// <summary>
        /// Returns true only when every row's IsModelValid passes and IsDataValid is set, and in
        /// that case it saves the data model first. With no rows, All returns true, so IsDataValid
        /// alone decides.
        /// </summary>
        public bool IsValid()
        {
            lock (_lockObject)
            {
                if (DocumentViewModel.Positions.All(item => item.IsModelValid()) && IsDataValid)
                {
                    DocumentViewModel.Save();
                    return true;
                }
            }
            return false;
        }
    }
}
