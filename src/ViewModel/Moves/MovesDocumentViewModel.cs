/*
 * View model behind the shipment document dialog. It holds one MoveDocumentDataModel and exposes
 * the commands the view binds to. Positions are added in several ways: by scanned barcode, by RFID
 * tag id, by an empty manual line, or from a preselected list of codes. Most editing commands,
 * including save and save-and-send, are disabled through IsLocked, which asks
 * DocumentsHelper.CanEditDocument about the current document item. Close, cancel and TORG-12
 * export stay available on locked documents. Saving checks every position and IsDataValid, then
 * saves and closes the dialog; sending happens only after Save reports success.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Moves
{
    using System.Linq;
    using System.Collections.Generic;

    using GalaSoft.MvvmLight.Command;

    using Ninject;

    using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
    using Alnotor.RFID.KIZ.WPF.DataModels.Moves;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Moves;
    using System.Windows.Input;
    using Alnotor.RFID.KIZ.DB.Helpers;
    using System.Linq.Expressions;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using System.Windows;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.Core;
    using System;

    public class MovesDocumentViewModel : ViewModelBase<IMovesDocumentView>
    {
        /// <summary>
        /// Backing field for DocumentViewModel, created lazily by its getter. IsLocked reads this
        /// field directly, so it can see null before the getter has first run.
        /// </summary>
        private MoveDocumentDataModel _documentViewModel;
        private bool _isDataValid;
        /// <summary>
        /// Starts true; OnClose switches it off once the dialog can be left.
        /// </summary>
        private bool _isRfidEnable = true;
        private IExcelService _excelService;
        private ICommand closeCommand;
        private ICommand setDiscountPriceCommand;
        private ICommand addKizCommand;
        private ICommand setPriceCommand;
        private ICommand saveCommand;
        private ICommand saveAndSendCommand;
        private ICommand addCommand;
        private ICommand deleteCommand;
        private ICommand cancelCommand;
        private ICommand newBarcodeCommand;
        private ICommand newRfid;
        private ICommand exportTorg12Command;

        /// <summary>
        /// The canExecute lambdas read IsLocked when queried rather than capturing it, so command
        /// availability follows whatever document is assigned later. The Excel service is resolved
        /// once here and reused by every export.
        /// </summary>
        public MovesDocumentViewModel(IMovesDocumentView view) : base(view)
        {
            AddCommand = new RelayCommand(AddPosition, () => !IsLocked);
            DeleteCommand = new RelayCommand<MoveDocumentPositionDataModel>(DeletePosition, value => !IsLocked);
            NewBarcodeCommand = new RelayCommand<string>(NewBarCode, value => !IsLocked);
            SetDiscountPrice = new RelayCommand<MoveDocumentPositionDataModel>(setDiscountPrice, value => !IsLocked);
            SetPrice = new RelayCommand<MoveDocumentPositionDataModel>(setPrice, value => !IsLocked);
            AddKiz = new RelayCommand<MoveDocumentPositionDataModel>(addKiz, value => !IsLocked);
            NewRfid = new RelayCommand<string>(NewRfidTag, value => !IsLocked);

            SaveCommand = new RelayCommand(OnSave, () => !IsLocked);
            SaveAndSendCommand = new RelayCommand(OnSaveAndSend, () => !IsLocked);
            CloseCommand = new RelayCommand(OnClose);
            CancelCommand = new RelayCommand(OnCancel);
            ExportTorg12Command = new RelayCommand(ExportTorg12);

            _excelService = ViewModelLocator.Instance.GetInstance<IExcelService>();
        }

        /// <summary>
        /// The command properties below share one pattern: assigning the same reference is ignored,
        /// otherwise the field is replaced and a change notification is raised under the property
        /// name.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return closeCommand; }

            set
            {
                if (closeCommand == value)
                    return;

                closeCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        public ICommand SetDiscountPrice
        {
            get { return setDiscountPriceCommand; }

            set
            {
                if (setDiscountPriceCommand == value)
                    return;

                setDiscountPriceCommand = value;
                RaisePropertyChanged("SetDiscountPrice");
            }
        }

        public ICommand AddKiz
        {
            get { return addKizCommand; }

            set
            {
                if (addKizCommand == value)
                    return;

                addKizCommand = value;
                RaisePropertyChanged("AddKiz");
            }
        }

        public ICommand SetPrice
        {
            get { return setPriceCommand; }

            set
            {
                if (setPriceCommand == value)
                    return;

                setPriceCommand = value;
                RaisePropertyChanged("SetPrice");
            }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand; }

            set
            {
                if (saveCommand == value)
                    return;

                saveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }

        public ICommand SaveAndSendCommand
        {
            get { return saveAndSendCommand; }

            set
            {
                if (saveAndSendCommand == value)
                    return;

                saveAndSendCommand = value;
                RaisePropertyChanged("SaveAndSendCommand");
            }
        }

        public ICommand AddCommand
        {
            get { return addCommand; }

            set
            {
                if (addCommand == value)
                    return;

                addCommand = value;
                RaisePropertyChanged("AddCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return deleteCommand; }

            set
            {
                if (deleteCommand == value)
                    return;

                deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return cancelCommand; }

            set
            {
                if (cancelCommand == value)
                    return;

                cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        public ICommand NewBarcodeCommand
        {
            get { return newBarcodeCommand; }

            set
            {
                if (newBarcodeCommand == value)
                    return;

                newBarcodeCommand = value;
                RaisePropertyChanged("NewBarcodeCommand");
            }
        }

        /// <summary>
        /// The setter is private and is assigned only in the constructor.
        /// </summary>
        public ICommand NewRfid
        {
            get { return newRfid; }
            private set
            {
                if (newRfid == value)
                    return;

                newRfid = value;
                RaisePropertyChanged("NewRfid");
            }
        }

        /// <summary>Команда экспорта данных документа в формат ТОРГ-12</summary>
        public ICommand ExportTorg12Command
        {
            get { return exportTorg12Command; }
            private set
            {
                if (exportTorg12Command == value)
                    return;

                exportTorg12Command = value;
                RaisePropertyChanged("ExportTorg12Command");
            }
        }

        /// <summary>
        /// Save refuses to persist unless this is true, whatever the positions report. The change
        /// is raised twice, once by name string and once by expression.
        /// </summary>
        public bool IsDataValid
        {
            get { return _isDataValid; }
            set
            {
                if (_isDataValid == value)
                    return;

                _isDataValid = value;
                RaisePropertyChanged("IsDataValid");
                RaisePropertyChanged(() => IsDataValid);
            }
        }

        /// <summary>
        /// The getter never returns null: on first access with no document assigned, it creates a
        /// new MoveDocument wrapped as IsNew. The setter also re-raises IsLocked, AllowEditing,
        /// AllowEditingTurnoverType and HelpString, because all of them are computed from the
        /// document.
        /// </summary>
        public MoveDocumentDataModel DocumentViewModel
        {
            get { return _documentViewModel ?? (_documentViewModel = new MoveDocumentDataModel { IsNew = true, Item = new MoveDocument() }); }
            set
            {
                if (_documentViewModel == value)
                    return;

                _documentViewModel = value;
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("AllowEditing");
                RaisePropertyChanged("AllowEditingTurnoverType");
                RaisePropertyChanged("HelpString");
                RaisePropertyChanged("DocumentViewModel");
            }
        }

        /// <summary>
        /// Recomputed on every read, so a document that becomes non-editable locks the view without
        /// any field being updated.
        /// </summary>
        public bool IsLocked { get { return !DocumentsHelper.CanEditDocument(_documentViewModel?.Item); } }

        public bool AllowEditing { get { return !IsLocked; } }

        /// <summary>
        /// The turnover type may change only while the document is editable and has no positions.
        /// This is why every method here that adds or removes positions raises this property.
        /// </summary>
        public bool AllowEditingTurnoverType { get { return AllowEditing && DocumentViewModel.Positions.Count == 0; } }

        public string HelpString { get { return DocumentHelper.GetDocumentHelpString(DocumentViewModel); } }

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
        /// Read from the global settings on every access, so no value is cached here.
        /// </summary>
        public int ScanerTimeOut
        {
            get { return KIZSettings.Instance.ScanerTimeOut; }
        }

        /// <summary>
        /// Shows whatever document is current, which is a fresh empty one if none has been assigned
        /// yet.
        /// </summary>
        public void ShowAsMain()
        {
            ShowContentService.ShowDialog(ViewCore, "Отгрузка юр. лицу со склада");
        }

        /// <summary>
        /// Wraps the given document as a new data model through the DocumentViewModel setter, so
        /// the dependent properties are notified before the dialog is shown.
        /// </summary>
        internal void ShowAsMain(MoveDocument obj)
        {
            DocumentViewModel = new MoveDocumentDataModel { IsNew = true, Item = obj };
            ShowContentService.ShowDialog(ViewCore, "Документ - " + obj.DocumentTitle);
        }

        /// <summary>
        /// Starts a document from preselected codes. Each line takes the model's regular price and
        /// its VAT amount; these values can be changed later with the price commands.
        /// </summary>
        internal void ShowAsMain(IEnumerable<KIZEntity> kizList)
        {
            // Positions are appended to the current document, which is lazily created if none
            // exists. The VAT amount is computed from the same model price that is stored as the
            // line price.
            foreach (var kiz in kizList)
            {
                var item = new MovePosition
                {
                    Kiz = kiz,
                    Price = kiz.Owner.DressModel.Price,
                    Nds = GetInstance<ISalesManager>().GetNDS(kiz.Owner.DressModel.Price)
                };
                var newMovePos = MoveDocumentPositionDataModelFactory.Create(DocumentViewModel, item, true);
                DocumentViewModel.Positions.Add(newMovePos);
            }

            ShowContentService.ShowDialog(ViewCore, "Документ - " + DocumentViewModel.Item.DocumentTitle);
            // Raised after the ShowDialog call returns, so bindings re-read the document and its
            // positions.
            RaisePropertyChanged("DocumentViewModel");
        }

        /// <summary>
        /// If any link from the position to its model is missing, the price becomes 0. For example,
        /// a code whose owner has no DressModel gives Price = 0.
        /// </summary>
        private void setDiscountPrice(MoveDocumentPositionDataModel obj)
        {
            obj.Price = obj?.KIZ?.Owner?.DressModel?.DiscountPrice ?? 0;
        }

        /// <summary>
        /// Same fallback as setDiscountPrice, but it uses the regular model price.
        /// </summary>
        private void setPrice(MoveDocumentPositionDataModel obj)
        {
            obj.Price = obj?.KIZ?.Owner?.DressModel?.Price ?? 0;
        }

        /// <summary>
        /// Codes already on the document and codes on its deleted positions are both handed to the
        /// selection dialog, which receives them as two separate lists. The dialog is queued with
        /// Dispatcher.BeginInvoke, so it opens after this command handler has returned. The chosen
        /// code is applied by assigning its SignNum to KIZString.
        /// </summary>
        private void addKiz(MoveDocumentPositionDataModel obj)
        {
            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();

            var alreadyAdded = obj.Parent.Positions.Select(x => x.KIZ).ToArray();
            var alreadyDeleted = obj.Parent.GetDeletedPositions().Select(x => x.Kiz).ToArray();

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    selectDialog.ShowDialog(ViewCore, alreadyAdded, alreadyDeleted, true);
                    if (selectDialog.SelectedKiz != null)
                        obj.KIZString = selectDialog.SelectedKiz.SignNum;
                }));
        }

        private void NewRfidTag(string obj)
        {
            // The tag id is matched against SignTID in the manager's full code list, and the first
            // match wins. An unknown tag does nothing at all.
            var newKIZ = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignTID == obj);
            if (newKIZ != null)
            {
                var newMovePos = MoveDocumentPositionDataModelFactory.Create(DocumentViewModel, new MovePosition(), true);
                newMovePos.KIZString = newKIZ.SignNum;
                // The position is kept only if assigning KIZString resolved a code object on it.
                // Otherwise the created position is simply dropped.
                if (newMovePos.KIZ != null)
                    DocumentViewModel.Positions.Add(newMovePos);
                RaisePropertyChanged(() => AllowEditingTurnoverType);
            }
        }

        private void OnClose()
        {
            // An unsaved, editable document is saved first. If validation fails, the dialog is
            // shown again and the method returns early, so RFID stays enabled.
            if (DocumentViewModel.NeedSave && !IsLocked)
            {
                if (!Save())
                {
                    ViewModelLocator.Instance.Get<IShowContentService>().ShowAsMain(View, "Документ - " + DocumentViewModel.Item.DocumentTitle);
                    return;
                }
            }
            IsRfidEnable = false;
            RaisePropertyChanged(() => IsRfidEnable);
        }

        private void NewBarCode(string obj)
        {
            // Unlike NewRfidTag, the scanned text is used directly as the code string. For an
            // unknown barcode, KIZ stays null and nothing is added, but AllowEditingTurnoverType
            // is still raised.
            var newMovePos = MoveDocumentPositionDataModelFactory.Create(DocumentViewModel, new MovePosition(), true);
            newMovePos.KIZString = obj;
            if (newMovePos.KIZ != null)
                DocumentViewModel.Positions.Add(newMovePos);
            RaisePropertyChanged(() => AllowEditingTurnoverType);
        }

        private void DeletePosition(MoveDocumentPositionDataModel obj)
        {
            // Editability is checked on the position's own MoveDocument, not through IsLocked.
            // Positions marked IsNew are removed without a question; any other position needs a
            // Yes answer.
            if (!DocumentsHelper.CanEditDocument(obj.Item.MoveDocument))
                ViewModelLocator.Instance.Get<System.Waf.Applications.Services.IMessageService>().ShowError(ViewCore, "Невозможно удалить позицию, т.к. документ был отправлен в систему «Маркировка»!");
            else
                if (obj.IsNew || ViewModelLocator.Instance.Get<System.Waf.Applications.Services.IMessageService>().ShowYesNoQuestion(ViewCore, "Удалить позицию?"))
                DocumentViewModel.Positions.Remove(obj);
            RaisePropertyChanged(() => AllowEditingTurnoverType);
        }

        private void AddPosition()
        {
            // Adds an empty line with no code, to be filled in by the user. Validation is left to
            // Save.
            var newMovePos = MoveDocumentPositionDataModelFactory.Create(DocumentViewModel, new MovePosition(), true);
            DocumentViewModel.Positions.Add(newMovePos);
            RaisePropertyChanged(() => AllowEditingTurnoverType);
        }

        private void OnCancel()
        {
            // NeedSave is cleared before closing, so the unsaved-changes check in OnClose sees
            // false for this document.
            DocumentViewModel.NeedSave = false;
            ShowContentService.Close(ViewCore);
        }

        private void OnSave()
        {
            Save();
        }

        /// <summary>
        /// Returns true when locked without saving anything, so callers treat a locked document as
        /// already saved. All() is true for an empty position list, so a document with no positions
        /// saves as long as IsDataValid is true. On success it saves and closes the dialog; on
        /// failure it shows an error and returns false.
        /// </summary>
        private bool Save()
        {
            if (IsLocked)
                return true;

            if (DocumentViewModel.Positions.All(item => item.IsModelValid()) && IsDataValid)
            {
                DocumentViewModel.Save();
                ShowContentService.Close(ViewCore);
                return true;
            }

            ViewModelLocator.Instance.GetInstance<System.Waf.Applications.Services.IMessageService>().ShowError(ViewCore, "Необходимо заполнить обязательные поля");
            return false;
        }

        private void OnSaveAndSend()
        {
            // A locked document also counts as a successful save here, so it is sent even though
            // nothing was written.
            if (Save())
                ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>().SendDocument(DocumentViewModel.Item);
        }

        #region Приватные методы
        private void ExportTorg12()
        {
            // Each returned string is reported as one created export file, and an empty result
            // means none were produced.
            IEnumerable<string> result = _excelService.ExportTorg12(DocumentViewModel?.Item);
            if (result.Count() == 0)
            {
                MessageBox.Show("Не создано ни одного файла экспорта формы ТОРГ 12");
                return;
            }

            string info = string.Empty;
            // Each entry goes on its own line. For example, results "a" and "b" produce the text
            // ":\r\na\r\nb" after the heading.
            foreach (string s in result)
                info += "\r\n" + s;

            MessageBox.Show($"Файлы экспорта формы ТОРГ 12:{info}");
        }
        #endregion
    }
}
