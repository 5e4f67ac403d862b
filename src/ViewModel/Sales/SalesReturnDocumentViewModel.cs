/*
 * Backs the sales return document screen: it lazily creates a new return document, lets the user
 * add, edit and delete its positions, and validates and saves it on request. Adding runs as a
 * wizard whose MasterState (Main, Step1, Step2, Edit) selects the view returned by View, while a
 * PositionMasterVM holds the scan, KIZ and remain choices of the current run. AddCommand advances
 * the wizard, SavePosition turns the master's data into a new position on DocumentViewModel, and
 * going back to Main through the State setter stops marking and RFID. RefreshData and IsValid
 * share one lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Waf.Applications.Services;
using System.Waf.Foundation;
using System.Windows.Input;

using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales.Steps;

using GalaSoft.MvvmLight.Command;

using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    /// <summary>
    /// The document data model lives in _documentViewModel and the wizard step in _state; most
    /// setters also raise notifications for the properties derived from them.
    /// </summary>
    public class SalesReturnDocumentViewModel : ViewModelBase<ISalesReturnDocument>, IFrameDataViewModel, IChangeView
    {
        private readonly ISalesManager _salesManager;
        private SalesReturnDocumentDataModel _documentViewModel;
        private bool _isDataValid;
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _saveAndSendCommand;
        private ICommand _saveAndReturnCommand;
        private ICommand _addCommand;
        private ICommand _deleteCommand;
        private ICommand _cancelCommand;
        private ICommand _cancelMasterCommand;
        private ICommand _markNewKizCommand;



        /// <summary>
        /// Add is enabled only while CanEdit and Delete only while CanDelete; both read the field,
        /// so until DocumentViewModel is first read or assigned both commands are disabled.
        /// </summary>
        public SalesReturnDocumentViewModel(ISalesReturnDocument view, ISalesManager salesManager)
            : base(view)
        {
            _salesManager = salesManager;

            AddCommand = new RelayCommand(AddPosition, () => CanEdit);
            DeleteCommand = new RelayCommand<SaleReturnPositionDataModel>(DeletePosition, (value) => CanDelete);
            CloseCommand = new RelayCommand(OnClose);
            CancelMasterCommand = new RelayCommand(OnCancelMaster);
            SaveAndReturnCommand = new RelayCommand(OnSavePositionAndReturn);

            MarkNewKizCommand = new RelayCommand<SaleReturnPositionDataModel>(OnMarkNewKiz);

            // Created up front so the State setter, View and OnMarkNewKiz, which dereference
            // PositionMaster, have an instance before the first Add.
            PositionMaster = new PositionMasterVM(this);

        }

        private Store _store;

        /// <summary>
        /// Existing position being remarked in the Edit state; set by OnMarkNewKiz and updated when
        /// AddPosition leaves Edit.
        /// </summary>
        private SaleReturnPositionDataModel _editPosition;

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value)
                    return;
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
                    return;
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
                    return;
                _saveAndSendCommand = value;
                RaisePropertyChanged("SaveAndSendCommand");
            }
        }

        public ICommand SaveAndReturnCommand
        {
            get { return _saveAndReturnCommand; }
            set
            {
                if (_saveAndReturnCommand == value)
                    return;
                _saveAndReturnCommand = value;
                RaisePropertyChanged("SaveAndReturnCommand");
            }
        }

        public ICommand AddCommand
        {
            get { return _addCommand; }
            set
            {
                if (_addCommand == value)
                    return;
                _addCommand = value;
                RaisePropertyChanged("AddCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (_deleteCommand == value)
                    return;
                _deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                    return;
                _cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        public ICommand CancelMasterCommand
        {
            get { return _cancelMasterCommand; }
            set
            {
                if (_cancelMasterCommand == value)
                    return;
                _cancelMasterCommand = value;
                RaisePropertyChanged("CancelMasterCommand");
            }
        }

        public ICommand MarkNewKizCommand
        {
            get { return _markNewKizCommand; }
            set
            {
                if (_markNewKizCommand == value)
                    return;
                _markNewKizCommand = value;
                RaisePropertyChanged("MarkNewKizCommand");
            }
        }

        /// <summary>
        /// Store is copied into the document only when DocumentViewModel lazily creates it; setting
        /// Store later leaves an existing document's Store unchanged and only raises notifications
        /// for the dependent properties.
        /// </summary>
        public Store Store
        {
            get { return _store; }
            set
            {
                if (_store == value)
                    return;

                _store = value;
                RaisePropertyChanged("DocumentViewModel");
                RaisePropertyChanged("MarkingSession");
                RaisePropertyChanged("CanEdit");
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("CanDelete");
                RaisePropertyChanged("Store");
            }
        }

        /// <summary>
        /// Taken from the first position's marking item; with no positions, or a first position
        /// without a marking item, a new empty MarkingSession is returned on each read.
        /// </summary>
        public MarkingSession MarkingSession
        {
            get
            {
                return DocumentViewModel.Positions.Select(x => x.MarkingItem).FirstOrDefault()?.MarkingSession ?? new MarkingSession();
            }
        }

        public SalesReturnDocumentDataModel DocumentViewModel
        {
            get
            {
                // The first read creates a new unsaved document with the next return number from
                // the sales manager and the current Store. This creation raises no change
                // notification.
                return _documentViewModel ?? (_documentViewModel = new SalesReturnDocumentDataModel()
                {
                    IsNew = true,
                    Item = new DB.Sales.SalesReturnDocument(),
                    Store = Store,
                    DocNumber = _salesManager.GenerateNewReturnDocNum().ToString() ?? ""
                });
            }
            set
            {
                if (_documentViewModel == value)
                    return;
                _documentViewModel = value;

                RaisePropertyChanged("MarkingSession");
                RaisePropertyChanged("CanEdit");
                RaisePropertyChanged("IsLocked");
                RaisePropertyChanged("CanDelete");
                RaisePropertyChanged("DocumentViewModel");
            }
        }

        public SaleReturnPositionDataModel EditPosition
        {
            get { return _editPosition; }
            set
            {
                if (_editPosition == value)
                    return;
                _editPosition = value;
                RaisePropertyChanged("EditPosition");
            }
        }


        /// <summary>
        /// Second gate checked by IsValid, besides each position's own IsModelValid.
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
        /// Serializes RefreshData and IsValid so a rollback and a save cannot interleave.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Заново загружает сведения о документе. Например, когда редактирование было отменено.
        /// </summary>
        public void RefreshData()
        {
            lock (_lockObject)
            {
                // If no document exists yet, the getter first creates a new one and that new one
                // is rolled back.
                DocumentViewModel.RollBack();
                RaisePropertyChanged(() => DocumentViewModel);
            }
        }

        /// <summary>
        /// Проверяет корректность данных и при успешной проверке сохраняет данные.
        /// </summary>
        public bool IsValid()
        {
            lock (_lockObject)
            {
                // Здесь мы не проверяем настройки, поскольку предполагаем, что положительно заполненными документ может быть только в случае верной настройки
                if (DocumentViewModel.Positions.All(item => item.IsModelValid()) && IsDataValid)
                {
                    DocumentViewModel.Save();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void OnClose()
        {
        }

        public bool CanEdit
        {
            // Reads the field, not DocumentViewModel, so asking CanEdit never triggers lazy
            // creation and never asks for a new document number.
            get { return _documentViewModel != null && _documentViewModel.CanEdit; }
        }

        public bool CanDelete
        {
            get { return _documentViewModel != null && _documentViewModel.CanDelete; }
        }

        public bool IsLocked
        {
            get { return !CanEdit; }
        }

        private void DeletePosition(SaleReturnPositionDataModel obj)
        {
            // A saved position whose document can no longer be edited is refused with an error and
            // nothing is removed.
            if (!obj.IsNew && !DocumentsHelper.CanEditDocument(obj.Item.SalesReturnDocument))
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(this.ViewCore, "Невозможно удалить позицию, т.к. документ был отправлен в систему «Маркировка»!");
                return;
            }

            // New positions are removed without a question; saved ones only after the user answers
            // yes.
            if (obj.IsNew || ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(this.ViewCore, "Удалить позицию?"))
            {
                DocumentViewModel.Positions.Remove(obj);
            }
        }

        /// <summary>
        /// Событие нажатия на кнопку Добавить позицию
        /// </summary>
        private void AddPosition()
        {
            // AddCommand doubles as the wizard's next button. From Main it switches off RFID on
            // the old master, starts a fresh master and enters Step1.
            if (State == MasterState.Main)
            {
                if (PositionMaster != null)
                    PositionMaster.IsRfidEnable = false;
                PositionMaster = new PositionMasterVM(this);
                State = MasterState.Step1;
                return;
            }

            if (State == MasterState.Step1)
            {
                // Without marking, the choice of a remain moves to Step2 with the master filtered
                // to that remain's model.
                if (PositionMaster.NoMark)
                {
                    PositionMaster.SetFiltredModelAtSelectedRemain();
                    State = MasterState.Step2;
                    return;
                }

                // Если KizEntity заполнено, значит отсканилась КИЗ-этикетка
                if (PositionMaster.KizEntity != null)
                {
                    // Если товар отсканился, но он повреждён, нужно перейти на страницу сканирования
                    // Т.к. перед этим произошло считывание этикетки, то текущим товаром является отсканированный товар
                    if (PositionMaster.IsDamaged)
                    {
                        State = MasterState.Step2;
                        return;
                    }
                    else
                    {
                        // An undamaged label is enough: the position is saved at once and the
                        // wizard returns to Main, skipping Step2.
                        SavePosition(PositionMaster);
                        State = MasterState.Main;
                    }
                }
            }
            else if (State == MasterState.Step2)
            {
                // Step2 always ends the run: the position is added and the State setter stops
                // marking and RFID.
                SavePosition(PositionMaster);
                State = MasterState.Main;
            }
            else if (State == MasterState.Edit)
            {
                // Edit changes the existing position instead of adding one; leaving Edit stops
                // marking through the State setter.
                if (EditPosition != null)
                {
                    // на первом шаге мог быть скан товара, тогда присваиваем ему владельца как отсканированный
                    EditPosition.MarkingItem = PositionMaster?.MarkingItem;
                    EditPosition.ApplyChanges();
                }
                State = MasterState.Main;
            }
        }

        private void OnSavePositionAndReturn()
        {
            // Saves the master's data as a new position whatever the current state, then returns
            // to Main.
            if (PositionMaster != null)
                SavePosition(PositionMaster);
            State = MasterState.Main;
        }

        private void SavePosition(PositionMasterVM positionMaster)
        {
            // IsDateRight is true unless the position came from a remain without marking;
            // IsKizDamaged copies the master's damage flag.
            var salesRefundPositionWrap = new SaleReturnPositionDataModel(DocumentViewModel)
            {
                Item = new DB.Sales.SalesReturnDocumentPosition(),
                IsNew = true,
                KIZ = positionMaster.KizEntity,
                MarkingItem = positionMaster.MarkingItem,
                IsDateRight = !positionMaster.NoMark,
                IsKizDamaged = positionMaster.IsDamaged
            };


            // Если шёл режим сканирования, то позиция имеет номенклатуру отсканированного товара
            if (positionMaster.Mark)
            {
                // Prefers the scanned item's model and falls back to the KIZ owner's model; if
                // neither exists the position gets no model.
                salesRefundPositionWrap.Model = positionMaster.MarkingItem != null ? positionMaster.MarkingItem.DressModel : positionMaster.KizEntity?.Owner?.DressModel;
            }
            // Если был выбран остаток, то позиция имеет номенклатуру остатка
            else
            {
                // Reads SelectedRemain without a null check, so this branch needs a remain chosen
                // in the master.
                salesRefundPositionWrap.Model = positionMaster.SelectedRemain.DressModel;
            }

            // Added as a new position; no check is made against positions already in the document.
            DocumentViewModel.Positions.Add(salesRefundPositionWrap);
        }

        private MasterState _state;

        /// <summary>
        /// Текущее состояние мастера
        /// </summary>
        public MasterState State
        {
            get { return _state; }
            set
            {
                // Leaving Step2 or Edit stops marking, and leaving Step1 or Step2 stops RFID, before
                // the switch. Entering Step2 starts marking after it, so at most one marking run is active.
                if (_state != value)
                {
                    if (_state == MasterState.Step2 || _state == MasterState.Edit)
                    {
                        PositionMaster.OnStopMarking();
                    }


                    if (_state == MasterState.Step1 || _state == MasterState.Step2)
                    {
                        PositionMaster.IsRfidEnable = false;
                    }

                    _state = value;
                    // View is derived from State, so the bound content is rebuilt after each
                    // switch.
                    RaisePropertyChanged("View");
                    RaisePropertyChanged("State");

                    if (_state == MasterState.Step2)
                    {
                        PositionMaster.OnStartMarking();
                    }
                }
            }
        }

        /// <summary>
        /// Модель мастера
        /// </summary>
        private PositionMasterVM _positionMaster;
        public PositionMasterVM PositionMaster
        {
            get { return _positionMaster; }
            set
            {
                if (_positionMaster == value)
                    return;
                _positionMaster = value;
                // Raised so the bound content rebuilds against the new master.
                RaisePropertyChanged("View");
                RaisePropertyChanged("PositionMaster");
            }
        }

        private void OnCancelMaster()
        {
            // Going to Main through the setter stops marking and RFID; nothing is saved.
            if (State != MasterState.Main)
                State = MasterState.Main;
        }

        public System.Waf.Applications.IView View
        {
            get
            {
                // Each read builds a new view instance. Reading it in Step1 also switches RFID on,
                // so RFID starts when the binding fetches the Step1 view; Main returns this view
                // model's own document view.
                switch (State)
                {
                    case MasterState.Step1:
                        var view = new WPF.View.Sales.StepChoose();
                        view.DataContext = this;
                        PositionMaster.IsRfidEnable = true;
                        return view;
                    case MasterState.Step2:
                        return new WPF.View.Sales.StepReturn.StepMarking() { DataContext = this };
                    case MasterState.Edit:
                        return new WPF.View.Sales.StepReturn.StepMarking() { DataContext = this };
                    default:
                        return base.ViewCore;
                }
            }
        }

        private void OnMarkNewKiz(SaleReturnPositionDataModel pData)
        {
            EditPosition = pData;

            // The backing field is set directly, so the State setter's stop and start logic is
            // skipped. Marking is started by hand below. Leaving Edit later stops it through the
            // State setter.
            _state = MasterState.Edit;
            // Filters the master to the edited position's model before marking starts, so scans
            // are matched against that model.
            PositionMaster.FiltredModel = EditPosition.Model;
            PositionMaster?.OnStartMarking();
            RaisePropertyChanged(() => View);
        }
    }
}
