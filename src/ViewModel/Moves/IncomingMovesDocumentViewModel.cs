/*
 * Runs a dialog for accepting an incoming move document. The user confirms positions by scanning a
 * barcode or an RFID tag, then saves, saves and sends, or rejects the document. `ShowAsMain(obj,
 * onSave)` wraps the document in `DocumentViewModel`, which `IsLocked` reads, so it must run
 * before any command or lock check. Every edit and save command is gated on `IsLocked`. Sending
 * first records any KIZ not yet in the local database, together with its remains, and then passes
 * the previous signs document and the saved document to the exchange service.
 */
using System;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.WPF.DataModels.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using Alnotor.RFID.KIZ.DB;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Moves
{
    public class IncomingMovesDocumentViewModel : ViewModelBase<IIncomingMovesDocumentView>
    {
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _saveAndSendCommand;
        private ICommand _saveAndSendRejectCommand;
        private ICommand _cancelCommand;
        private ICommand _newBarcodeCommand;
        private ICommand _newRfid;
        /// <summary>
        /// Data model of the open document. Its `IsLocked` flag drives `IsLocked`, `AllowEditing`
        /// and every guarded command's can-execute check.
        /// </summary>
        private IncomingMoveDocumentDataModel _documentViewModel;

        private readonly IDatabase _database;
        private readonly IRemainsManager _remainsManager;

        public IncomingMovesDocumentViewModel(IIncomingMovesDocumentView view, IDatabase database, IRemainsManager remainsManager)
            : base(view)
        {
            _database = database;
            _remainsManager = remainsManager;
            // Scan commands take the scanned string as their parameter and are disabled while the
            // document is locked. Close and Cancel stay available in every state.
            NewBarcodeCommand = new RelayCommand<string>(NewBarCode, _ => !IsLocked);
            NewRfid = new RelayCommand<string>(NewRfidTag, _ => !IsLocked);
            
            SaveCommand = new RelayCommand(OnSave, () => !IsLocked);
            SaveAndSendCommand = new RelayCommand(OnSaveAndSend, () => !IsLocked);
            SaveAndSendRejectCommand = new RelayCommand(OnSaveAndSendReject, () => !IsLocked);
            CloseCommand = new RelayCommand(OnClose);
            CancelCommand = new RelayCommand(OnCancel);
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value)
                {
                    return;
                }
                _closeCommand = value;
                RaisePropertyChanged("CloseCommand");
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

        public ICommand SaveAndSendRejectCommand
        {
            get { return _saveAndSendRejectCommand; }
            set
            {
                if (_saveAndSendRejectCommand == value)
                {
                    return;
                }
                _saveAndSendRejectCommand = value;
                RaisePropertyChanged("SaveAndSendRejectCommand");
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

        public ICommand NewBarcodeCommand
        {
            get { return _newBarcodeCommand; }
            set
            {
                if (_newBarcodeCommand == value)
                {
                    return;
                }
                _newBarcodeCommand = value;
                RaisePropertyChanged("NewBarcodeCommand");
            }
        }

        public ICommand NewRfid
        {
            get { return _newRfid; }
            private set
            {
                if (_newRfid == value)
                {
                    return;
                }
                _newRfid = value;
                RaisePropertyChanged("NewRfid");
            }
        }

        public IncomingMoveDocumentDataModel DocumentViewModel
        {
            get { return _documentViewModel; }
            set
            {
                if (_documentViewModel == value) return;
                _documentViewModel = value;
                // `IsLocked` and `AllowEditing` are computed from the document, so bindings are
                // told to re-read them whenever the document is replaced.
                RaisePropertyChanged(() => IsLocked);
                RaisePropertyChanged(() => AllowEditing);
                RaisePropertyChanged("DocumentViewModel");
            }
        }

        public bool AllowEditing { get { return !IsLocked; } }

        /// <summary>
        /// Starts enabled. `OnClose` turns it off once the dialog is closing.
        /// </summary>
        private bool _isRfidEnable = true;
        public bool IsRfidEnable
        {
            get { return _isRfidEnable; }
            set
            {
                if (_isRfidEnable == value)
                    return;

                _isRfidEnable = value;
                RaisePropertyChanged("IsRfidEnable");
            }
        }

        /// <summary>
        /// Read live from the shared settings on every access, so a change in settings shows up on
        /// the next read.
        /// </summary>
        public int ScanerTimeOut
        {
            get { return ConfigBase<KIZSettings>.Instance.ScanerTimeOut; }
        }

        public void ShowAsMain()
        {
            ShowContentService.ShowDialog(ViewCore, "Отгрузка юр. лицу со склада");
        }
        /// <summary>
        /// Callback from the caller. It runs after a successful save with send or after a reject,
        /// just before the dialog closes.
        /// </summary>
        private Action _onSave;

        internal void ShowAsMain(IncomingMoveDocument obj, Action onSave = null)
        {
            DocumentViewModel = new IncomingMoveDocumentDataModel(obj);            
            ShowContentService.ShowDialog(ViewCore, @"Документ - " + obj.DocumentTitle);
            _onSave = onSave;
        }

        /// <summary>
        /// Looks up the known KIZ whose `SignTID` equals the scanned tag exactly, then confirms the
        /// first document position whose KIZ has the same `SignNum`, ignoring case. Only one
        /// position is confirmed per scan, and unknown tags are ignored.
        /// </summary>
        private void NewRfidTag(string obj)
        {
            var kiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x=>x.SignTID == obj);

            if (kiz != null)
            {
                foreach (var position in DocumentViewModel.Positions)
                {
                    if (position != null && position.KIZ?.SignNum.EqualsIgnoreCase(kiz.SignNum) == true && CanConfirmPosition(position))
                    {
                        position.IsConfirmed = true;
                        return;
                    }
                }
            }
        }

        private void OnClose()
        {
            // Uses the non-sending save, which shows an error when nothing is confirmed and
            // otherwise saves without closing the view.
            Save(false);
            IsRfidEnable = false;
            RaisePropertyChanged(() => IsRfidEnable);
        }

        /// <summary>
        /// Same matching as `NewRfidTag`, but the KIZ lookup compares the scanned string with
        /// `SignNum`, and that comparison is case-sensitive.
        /// </summary>
        private void NewBarCode(string obj)
        {
            var kiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignNum == obj);
            if (kiz != null)
            {
                foreach (var position in DocumentViewModel.Positions)
                {
                    if (position != null && position.KIZ?.SignNum.EqualsIgnoreCase(kiz.SignNum) == true && CanConfirmPosition(position))
                    {
                        position.IsConfirmed = true;
                        return;
                    }
                }
            }
        }

        private void OnCancel()
        {
            // Cleared so the data model treats the document as not needing a save before the view
            // closes.
            DocumentViewModel.NeedSave = false;
            ShowContentService.Close(ViewCore);
        }

		private void OnSave()
        {
            Save(false);
        }

        /// <summary>
        /// Currently depends only on the document's lock state. The position argument does not
        /// affect the result.
        /// </summary>
        private bool CanConfirmPosition(IncomingMoveDocumentPositionDataModel position)
        {
            return AllowEditing;
        }

        private void Save(bool withSend)
        {
            // This is a deferred query, so it is evaluated again by `Any()` and again by `Count()`
            // in the confirmation prompt.
            var confirmedPositions = from x in DocumentViewModel.Positions where x.IsConfirmed select x.Item;
            // Saving with no confirmed position is refused with an error, and the document is not
            // saved.
            if (!confirmedPositions.Any())
            {
                ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(ViewCore, "Нельзя сохранить документ, в котором не выбраны позиции!");
                return;
            }
            // A null result means the save produced nothing, and then nothing further happens.
            var item = DocumentViewModel.Save();
            // When saving without send, the flow stops here: the dialog stays open and `_onSave`
            // is not called.
            if (item != null && withSend)
            {
                // The prompt shows confirmed versus total positions, for example "3 из 5". If the
                // user answers no, nothing is sent, but the callback still runs and the dialog
                // still closes.
                if (ViewModelLocator.Instance.GetInstance<IMessageService>()
                    .ShowYesNoQuestion(ViewCore, "Дальнейшее редактирование документа будет запрещено! Вы подтверждаете приёмку " +
                        confirmedPositions.Count().ToString() + " из " + DocumentViewModel.Positions.Count.ToString() + " позиций документа?"))
                {
                    // Local KIZ records and remains are created before sending, from the previous
                    // signs document that the save linked to the item.
                    AddKIZesAndRemains(item.Previous);
                    // The previous signs document is sent together with the newly saved one, in
                    // that order.
                    ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>()
                        .SendDocuments(new ICanExchangeWithGism[] {item.Previous, item});
                }
                
                _onSave?.Invoke();
                ShowContentService.Close(ViewCore);
            }
        }

        /// <summary>
        /// Метод, добавляющий остатки в локальную БД и КИЗы, которые ранее не были присланы с ПК
        /// </summary>
        private void AddKIZesAndRemains(MoveCommitSignsDocument signsDoc)
        {
            // Creates local records only for KIZ not already stored, matched by `SignNum` ignoring
            // case. Existing entries are left unchanged. All additions are committed by the single
            // `SaveChanges` at the end.
            foreach (var position in signsDoc.Positions)
            {
                var kizInfo = position.Kiz;
                var dressModel = position.DressModel;
                // `SingleOrDefault` throws if more than one stored KIZ matches the same `SignNum`.
                var kiz = _database.KIZEntities.SingleOrDefault(x => x.SignNum.EqualsIgnoreCase(kizInfo.SignNum));
                if (kiz == null)
                {
	                kiz = new KIZEntity {
		                SignNum = kizInfo.SignNum,
		                SignTID = kizInfo.SignTID,
		                SGTIN96 = kizInfo.SGTIN96
	                };

	                // The GTIN is copied only when it is non-empty, so a blank value never
	                // overwrites `GTINFromGISM`.
	                if (!string.IsNullOrEmpty(kizInfo.GTIN))
                        kiz.GTINFromGISM = kizInfo.GTIN;
                    _database.KIZEntities.Add(kiz);

                    // A position with a dress model adds one unit to remains, labelled with the
                    // parent document's number. A position without one only marks the new KIZ as
                    // `IsMarkedInGISM`.
                    if (position.DressModel != null)
                    {
                        _remainsManager.AddToRemains(dressModel, 1, null, kiz, false, $"Приёмка {signsDoc.Parent.MoveDocNum}");
                    }
                    else
                        kiz.IsMarkedInGISM = true;

                    
                }
	                
            }
            _database.SaveChanges();
        }

		/// <summary>
		/// Throws if read before `DocumentViewModel` is set, because it dereferences the document
		/// directly.
		/// </summary>
		public bool IsLocked
        {
            get { return DocumentViewModel.IsLocked; }
        }

        private void OnSaveAndSend()
        {
            Save(true);
        }

        /// <summary>
        /// Rejects only after a yes/no confirmation. If `Reject()` returns null, the dialog stays
        /// open and nothing is sent.
        /// </summary>
        private void OnSaveAndSendReject()
        {
            if (ViewModelLocator.Instance.GetInstance<IMessageService>()
               .ShowYesNoQuestion(ViewCore, "Дальнейшее редактирование документа будет запрещено! Вы отказываетесь от приёмки по этому документу?"))
            {
                var item = DocumentViewModel.Reject();
                if (item != null)
                {
                    // Unlike save with send, only the single rejected document is sent, with no
                    // previous signs document and no local KIZ or remains updates.
                    ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>().SendDocument(item);                    
                    _onSave?.Invoke();
                    ShowContentService.Close(ViewCore);
                }
            }
        }
    }

}
