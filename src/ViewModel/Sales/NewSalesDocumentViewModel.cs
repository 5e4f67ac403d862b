/*
 * Backs the view for creating or editing one sales document, whose model is created lazily on
 * first read of DocumentViewModel and can be replaced through its setter. Positions come from a
 * typed barcode, a scanned RFID tag, a KIZ picked in a selection dialog, or a blank add. Every
 * command wired in the constructor except CloseCommand is enabled only while CanEdit holds, so
 * setting Store or DocumentViewModel re-raises CanEdit to refresh the buttons. RefreshData rolls
 * unsaved edits back, and IsValid saves the document only when the checks pass; both run under one
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Waf.Foundation;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    /// <summary>
    /// Модель представления вида детализации документа продажи
    /// </summary>
    public class NewSalesDocumentViewModel:ViewModelBase<INewSalesDocument>, IFrameDataViewModel
    {
        /// <summary>
        /// Supplies new document numbers, the list of position types and the default position type.
        /// </summary>
        private readonly ISalesManager _salesManager;
        private SalesDocumentDataModel _documentViewModel;

        /// <summary>
        /// Read from the settings singleton on every get, so a changed setting is picked up without
        /// rebuilding this model.
        /// </summary>
        public int ScanerTimeOut
        {
            get { return KIZSettings.Instance.ScanerTimeOut; }
        }

        private Store _store;
        /// <summary>
        /// Taken only by RefreshData and IsValid, so a rollback and a validate-and-save never run
        /// at the same time on this instance.
        /// </summary>
        private object _lockObject = new object();

        public Store Store
        {
            get { return _store; }
            set
            {
                if (_store == value) return;
                _store = value;
                // Checks the field rather than the property, so setting Store before the document
                // exists does not build it; the later lazy build copies Store in instead.
                // Documents that are not new keep their own store.
                if (_documentViewModel != null && _documentViewModel.IsNew)
                {
                    _documentViewModel.Store = value;
                }
                // DocumentViewModel, HelpString and CanEdit all depend on the document and its
                // store, so bindings are told to re-read them.
                RaisePropertyChanged(() => DocumentViewModel);
                RaisePropertyChanged(() => HelpString);
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => Store);
            }
        }

        /// <summary>
        /// RelayCommand re-evaluates each CanEdit lambda whenever WPF queries CanExecute, so the
        /// commands switch on and off with the document's editable state.
        /// </summary>
        public NewSalesDocumentViewModel(INewSalesDocument view, ISalesManager salesManager) : base(view)
        {
            _salesManager = salesManager;

            AddCommand = new RelayCommand(AddPosition, () => CanEdit);
            DeleteCommand = new RelayCommand<SalePositionDataModel>(DeletePosition, (value) => CanEdit);
            NewBarcodeCommand = new RelayCommand<string>(NewBarCode, (value) => CanEdit);
            SetDiscountPrice = new RelayCommand<SalePositionDataModel>(setDiscountPrice, (value) => CanEdit);
            SetPrice = new RelayCommand<SalePositionDataModel>(setPrice, (value) => CanEdit);
            AddKiz = new RelayCommand<SalePositionDataModel>(addKiz, (value) => CanEdit);
            NewRfid = new RelayCommand<string>(NewRfidTag, (value) => CanEdit);
            CloseCommand = new RelayCommand(OnClose);
        }

        public ICommand CloseCommand { get { return _closeCommand; } set { if (_closeCommand == value) return; _closeCommand = value; RaisePropertyChanged(() => CloseCommand); } }
        public ICommand SetDiscountPrice { get { return _setDiscountPrice; } set { if (_setDiscountPrice == value) return; _setDiscountPrice = value; RaisePropertyChanged(() => SetDiscountPrice); } }
        public ICommand AddKiz { get { return _addKiz; } set { if (_addKiz == value) return; _addKiz = value; RaisePropertyChanged(() => AddKiz); } }
        public ICommand SetPrice{ get { return _setPrice; } set { if (_setPrice == value) return; _setPrice = value; RaisePropertyChanged(() => SetPrice); } }
        public ICommand SaveCommand{ get { return _saveCommand; } set { if (_saveCommand == value) return; _saveCommand = value; RaisePropertyChanged(() => SaveCommand); } }
        public ICommand SaveAndSendCommand { get { return _saveAndSendCommand; } set { if (_saveAndSendCommand == value) return; _saveAndSendCommand = value; RaisePropertyChanged(() => SaveAndSendCommand); } }
        public ICommand AddCommand { get { return _addCommand; } set { if (_addCommand == value) return; _addCommand = value; RaisePropertyChanged(() => AddCommand); } }
        public ICommand DeleteCommand { get { return _deleteCommand; } set { if (_deleteCommand == value) return; _deleteCommand = value; RaisePropertyChanged(() => DeleteCommand); } }
        public ICommand CancelCommand { get { return _cancelCommand; } set { if (_cancelCommand == value) return; _cancelCommand = value; RaisePropertyChanged(() => CancelCommand); } }
        public ICommand NewBarcodeCommand { get { return _newBarcodeCommand; } set { if (_newBarcodeCommand == value) return; _newBarcodeCommand = value; RaisePropertyChanged(() => NewBarcodeCommand); } }
        

        /// <summary>
        /// Starts true; only OnClose turns it off.
        /// </summary>
        private bool _isRfidEnable = true;
        public ICommand NewRfid
        {
            get { return _newRfid; }
            private set { if (_newRfid == value) return; _newRfid = value; RaisePropertyChanged(() => NewRfid); }
        }

        public bool IsRfidEnable
        {
            get { return _isRfidEnable; }
            set { if (_isRfidEnable == value) return; _isRfidEnable = value; RaisePropertyChanged(() => IsRfidEnable); }
        }
        /// <summary>
        /// Модель представления документа
        /// </summary>
        public SalesDocumentDataModel DocumentViewModel
        {
            get
            {
                // Built lazily on first read, so the first access (often from HelpString or a
                // binding) calls GenerateNewDocNum and takes whatever Store holds at that moment;
                // setting Store afterwards copies it into the already created new document.
                return _documentViewModel ?? (_documentViewModel = new SalesDocumentDataModel()
                {
                    IsNew = true, Item = new SaleDocument(), Store = Store, DocNumber  = _salesManager.GenerateNewDocNum().ToString() ?? "",
                });
            }
            set
            {
                // The new document changes the help text and the editable state, so both are
                // raised along with the property itself.
                if (_documentViewModel == value) return;
                
                    _documentViewModel = value;
                    RaisePropertyChanged(() => HelpString);
                    RaisePropertyChanged(() => CanEdit);
                    RaisePropertyChanged(() => DocumentViewModel);
            }
        }

        public IEnumerable<SalePositionDocType> TypeList
        {
            // Passed straight through from the sales manager each time it is read.
            get { return _salesManager.SalePositionDocTypes; }
            
        }

        private bool _isDataValid;

        /// <summary>
        /// Признак что данные заполнены верно
        /// </summary>
        public bool IsDataValid
        {
            get { return _isDataValid; }
            set
            {
                if (_isDataValid == value) return;
                _isDataValid = value;
                RaisePropertyChanged(() => IsDataValid);
                RaisePropertyChanged(()=>IsDataValid);
            }
        }

        /// <summary>
        /// Подсказка
        /// </summary>
        public string HelpString
        {
            // Reading the property may trigger the lazy creation of the document.
            get { return DocumentHelper.GetDocumentHelpString(DocumentViewModel); }
        }

        /// <summary>
        /// Обновить данные
        /// </summary>
        public void RefreshData()
        {
            lock (_lockObject)
            {
                // Discards unsaved changes in the document model, then notifies so bound controls
                // show the restored values.
                DocumentViewModel.RollBack();
                RaisePropertyChanged(()=>DocumentViewModel);
            }
        }

        /// <summary>
        /// Проверка всех полей
        /// </summary>
        /// <returns>true - данные введены верно</returns>
        public bool IsValid()
        {
            lock (_lockObject)
            {
                // All returns true for an empty list, so a document with no positions passes when
                // IsDataValid is set. Example: three positions, one invalid, means no save and
                // false is returned.
                if (DocumentViewModel.Positions.All((item) => item.IsModelValid()) && IsDataValid)
                {
                    // Saving happens inside the lock, so RefreshData cannot roll back halfway
                    // through a save.
                    DocumentViewModel.Save();
                    return true;
                }
            }
            return false;
        }

        private void OnClose()
        {
            IsRfidEnable = false;
            RaisePropertyChanged(() => IsRfidEnable);
        }

        private void NewRfidTag(string obj)
        {
            // Matches the scanned tag value against SignTID of every known KIZ; an unknown tag is
            // ignored without any message.
            KIZEntity findKiz =
                ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignTID == obj);

            if (findKiz != null)
            {

            // The position gets the KIZ's SignNum, not the tag value, as its KIZ string.
            SalePositionDataModel positionDataModel = new SalePositionDataModel(DocumentViewModel)
            {
                Item = new SalePosition()
                {
                   
                },
                IsNew = true,
                KIZString = findKiz.SignNum,
                DocType = GetDefaultDocType()
            };

            // The position is added only if its KIZ is non-null once KIZString is set.
            if (positionDataModel.KIZ != null)
            {
                DocumentViewModel.Positions.Add(positionDataModel);
            }
            }
        }

        private void addKiz(SalePositionDataModel obj)
        {

            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();

            // KIZs already used by this document's positions are collected and handed to the
            // dialog.
            var vv = (from x in obj.Parent.Positions
                select x.KIZ).ToArray();

            // KIZs of positions deleted from the document are collected and handed to the dialog
            // as well.
            var kk = (from x in obj.Parent.GetDeletedPositions()
                select x.Kiz).ToArray();


            // A missing store or one with ID 0 is passed to the dialog as null.
            var store = _documentViewModel.Store == null || _documentViewModel.Store.ID == 0 ? null : _documentViewModel.Store;

            // BeginInvoke queues the dialog on the UI dispatcher, so this method returns before
            // the dialog is shown or closed.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => {

                    selectDialog.ShowDialog(ViewCore, store, vv , kk, true);
                    // Closing the dialog without a choice leaves the position's KIZ string
                    // unchanged.
                    if (selectDialog.SelectedKiz != null)
                    {
                        obj.KIZString = selectDialog.SelectedKiz.SignNum;
                    }

            }));
        }

        private void setPrice(SalePositionDataModel salePositionDataModel)
        {
            // Any missing link from position to KIZ, owner or dress model makes the price 0.
            salePositionDataModel.Price = salePositionDataModel?.KIZ?.Owner?.DressModel?.Price ?? 0;
        }

        private void setDiscountPrice(SalePositionDataModel salePositionDataModel)
        {
            // Same chain as setPrice but takes the discount price; a missing link gives 0.
            salePositionDataModel.Price = salePositionDataModel?.KIZ?.Owner?.DressModel?.DiscountPrice ?? 0;
        }

        /// <summary>
        /// The scanned or typed text becomes the KIZ string directly, unlike NewRfidTag, which
        /// looks up the KIZ first.
        /// </summary>
        private void NewBarCode(string obj)
        {
            SalePositionDataModel positionDataModel = new SalePositionDataModel(DocumentViewModel)
            {
                Item = new SalePosition()
                {
                    
                },
                IsNew = true,
                KIZString = obj,
                DocType = GetDefaultDocType()
            };

            // Example: a code that resolves to no KIZ leaves KIZ null, so nothing is added and no
            // message is shown.
            if (positionDataModel.KIZ != null)
            {
                DocumentViewModel.Positions.Add(positionDataModel);
            }

        }

        /// <summary>
        /// Used by every path that creates a position, so all new positions start with the same
        /// type.
        /// </summary>
        private SalePositionDocType GetDefaultDocType()
        {
            return _salesManager.DefaultSalePositionDocType;
        }

        
        /// <summary>
        /// Признак возможности редактирования документа
        /// </summary>
        public bool CanEdit
        {
            get
            {
                // Reads the field, not the property, so querying CanEdit never triggers the lazy
                // creation of the document.
                return DocumentsHelper.CanEditDocument(_documentViewModel?.Item);
            }
        }

        private void DeletePosition(SalePositionDataModel obj)
        {
            // Checks the document entity linked to this position; if it may no longer be edited,
            // an error is shown and nothing is removed.
            if (!obj.Item.SaleDocument.CanEditDocument())
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, "Невозможно удалить позицию, т.к. документ был отправлен в систему «Маркировка»!");
                return;
            }
            // Unsaved new positions are removed at once; saved ones are removed only after the
            // user answers Yes.
            if (obj.IsNew || ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "Удалить позицию?"))
            {
                DocumentViewModel.Positions.Remove(obj);
            }
        }

        private void AddPosition()
        {
            // Adds an empty position with the default type and no KIZ; unlike the scan paths, it
            // skips the KIZ check.
            DocumentViewModel.Positions.Add(new SalePositionDataModel(DocumentViewModel) { Item = new SalePosition(), IsNew = true, DocType = GetDefaultDocType() });
        }

        /// <summary>
        /// Backing fields for the command properties above; each setter raises a change
        /// notification only when the value differs.
        /// </summary>
        ICommand _closeCommand;
        ICommand _setDiscountPrice;
        ICommand _addKiz;
        ICommand _setPrice ;
        ICommand _saveCommand;
        ICommand _saveAndSendCommand;
        ICommand _addCommand;
        ICommand _deleteCommand;
        ICommand _cancelCommand;
        ICommand _newBarcodeCommand;
        ICommand _newRfid;
        
    }
}
