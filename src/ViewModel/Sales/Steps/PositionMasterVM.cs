/*
 * Handles one step of the sales-return wizard, where the user picks the item being returned,
 * either by its marking code (KIZ) or, with NoMark set, by a stock remain that has no code.
 * Barcode, RFID and dialog inputs all feed a code string into KizString, which validates it and
 * sets KizEntity. Changes to KizEntity, NoMark and SelectedRemain refresh FiltredModel and
 * CanMoveView. OnStartMarking sets up a lazily created MarkingViewModel from the parent document.
 * Each item it marks is passed back to the parent through AddCommand, and OnStopMarking releases
 * the marker.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Controls;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales.Steps
{
    public class PositionMasterVM : DataModel
    {
        private KIZEntity _kizEntity;
        private bool _noMark;
        private readonly SalesReturnDocumentViewModel _salesReturnDocumentViewModel;
        private MarkingViewModel _markingViewModel;
        /// <summary>
        /// Model requested for items without a code; FiltredModel uses it only when KizEntity has
        /// no Owner.
        /// </summary>
        private DressModel _requestFiltredModel;
        public KIZEntity KizEntity
        {
            get { return _kizEntity; }
            set
            {
                if (_kizEntity == value) return;
                _kizEntity = value;
                // FiltredModel, KizString and CanMoveView are all computed from KizEntity, so each
                // must be refreshed whenever it changes.
                RaisePropertyChanged("FiltredModel");
                RaisePropertyChanged("KizString");
                RaisePropertyChanged("CanMoveView");
                RaisePropertyChanged("KizEntity");
            }
        }

        public DressModel FiltredModel
        {
            get
            {
                // A code that belongs to an owner always wins, so while KizEntity has an Owner,
                // assigning this property changes nothing the getter returns.
                if (KizEntity?.Owner != null)
                    return KizEntity?.Owner.DressModel;
                return _requestFiltredModel;
            }
            set
            {
                if (_requestFiltredModel == value)
                    return;
                _requestFiltredModel = value;
                RaisePropertyChanged("FiltredModel");
            }
        }

        private MarkingItem _markingItem;

        private IDatabase _database;
        public MarkingItem MarkingItem
        {
            get { return _markingItem; }
            set
            {
                if (_markingItem == value) return;
                _markingItem = value;
                RaisePropertyChanged("MarkingItem");
            }
        }

        private bool _isDamaged;

        public bool IsDamaged
        {
            get { return _isDamaged; }
            set
            {
                if (_isDamaged == value)
                    return;
                _isDamaged = value;
                RaisePropertyChanged("IsDamaged");
            }
        }

        public bool NoMark
        {
            get { return _noMark; }
            set
            {
                if (_noMark == value) return;
                _noMark = value;
                RaisePropertyChanged("Mark");
                RaisePropertyChanged("CanMoveView");
                RaisePropertyChanged("NoMark");
                // Choosing "no mark" drops any scanned code and forces IsDamaged on. Clearing
                // NoMark again leaves IsDamaged as it is.
                if (value)
                {
                    KizEntity = null;
                    RaisePropertyChanged(() => KizString);
                    IsDamaged = true;
                }
                RaisePropertyChanged(() => Mark);
                RaisePropertyChanged(() => CanMoveView);
            }
        }

        public bool Mark
        {
            get { return !NoMark; }
        }

        public string KizString
        {
            get { return KizEntity?.SignNum; }
            set
            {
                // The comparison is against the current entity's SignNum, so rescanning the same
                // code does no work.
                if (string.Equals(KizString, value, StringComparison.Ordinal)) return;

                // While NoMark is set, incoming codes are ignored and the getter keeps returning
                // nothing.
                if (!NoMark)
                {
                    KIZEntity kiz = ViewModelLocator.Instance.GetInstance<IKIZManager>().GetKIZBySignNum(value);
                    if (kiz != null)
                    {
                        var remain = ViewModelLocator.Instance.GetInstance<IRemainsManager>().GetRemainByKiz(kiz);
                        // Sums the Shift of the model's remain movements for this code. A positive
                        // balance means the item is still counted as in stock, so it cannot be
                        // returned. If no remain is found, sum is null and the comparison with
                        // zero is false.
                        var sum = remain?.DressModel.RemainMovements.Where(x => x.KIZ == kiz).Sum(x => x.Shift);
                        if (sum > 0)
                        {
                            ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(Application.Current.MainWindow, "У данного КИЗ есть остатки на складе! Возврат невозможен!");
                            // Notifying without changing KizEntity makes the bound field revert to
                            // the previously accepted code.
                            RaisePropertyChanged("KizString");
                            return;
                        }

                        // Rejects a code that already appears in a position of the parent
                        // document, so one item cannot be returned twice.
                        if (_salesReturnDocumentViewModel?.DocumentViewModel?.Positions != null && _salesReturnDocumentViewModel.DocumentViewModel.Positions.Any(x => x.KIZ == kiz))
                        {
                            ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(Application.Current.MainWindow, "Данный КИЗ уже есть в текущем документе!");
                            RaisePropertyChanged("KizString");
                            return;
                        }

                        KizEntity = kiz;
                    }
                    // An unknown code also lands here without changing KizEntity, so the
                    // notification puts the old value back into the field.
                    RaisePropertyChanged(() => KizString);
                    
                }

                RaisePropertyChanged("KizString");
            }
        }

        public PositionMasterVM()
        {
            _database = ViewModelLocator.Instance.GetInstance<IDatabase>();
            // Both scanner commands are disabled while NoMark is set, matching the setter, which
            // ignores codes in that mode.
            NewBarcodeCommand = new RelayCommand<string>(NewBarCode, (x) => !NoMark);
            NewRfid = new RelayCommand<string>(NewRfidTag, (x) => !NoMark);
        }

        private void AddKiz()
        {
            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();

            // The dialog is queued on the dispatcher, so it opens after the command handler
            // returns. The chosen code then goes through the same checks in KizString.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                selectDialog.ShowDialogForAll(Application.Current.MainWindow);
                if (selectDialog.SelectedKiz != null)
                {
                    KizString = selectDialog.SelectedKiz.SignNum;
                    RaisePropertyChanged(() => KizString);
                }
            }));

        }

        public PositionMasterVM(SalesReturnDocumentViewModel salesReturnDocumentViewModel)
            : this()
        {
            _salesReturnDocumentViewModel = salesReturnDocumentViewModel;
        }

        public MarkingViewModel MarkingViewModel
        {
            get
            {
                // Created on first access and subscribed to OnItemMarked. If the marker's view is
                // a Window, it is wrapped in TrainChildControl so it can be hosted inside this
                // step.
                if (_markingViewModel == null)
                {
                    _markingViewModel = ViewModelLocator.Instance.GetInstance<MarkingViewModel>();
                    _markingViewModel.OnItemMarked += MarkingViewModelOnItemMarked;
                    // At this point the backing field is already set, so this read of the property
                    // returns it and does not create a second instance.
                    var markingWindow = MarkingViewModel.View as Window;
                    MarkingView = markingWindow != null
                        ? new TrainChildControl(markingWindow)
                        : MarkingViewModel.View;
                    RaisePropertyChanged(() => MarkingView);
                }
                return _markingViewModel;
            }
            set
            {
                if (_markingViewModel == value)
                    return;
                // Only clearing the marker stops its reader and unsubscribes. Assigning a
                // different non-null instance does not subscribe it to OnItemMarked.
                if (value == null)
                {
                    _markingViewModel?.StopReader();

                    if (_markingViewModel != null)
                        _markingViewModel.OnItemMarked -= MarkingViewModelOnItemMarked;
                }
                _markingViewModel = value;
                RaisePropertyChanged("MarkingViewModel");
                RaisePropertyChanged(() => MarkingView);
            }
        }

        /// <summary>
        /// Выставить модификацию у выбранного остатка
        /// </summary>
        public void SetFiltredModelAtSelectedRemain()
        {
            // Writes the backing field directly, so no change notification is raised for
            // FiltredModel.
            _requestFiltredModel = SelectedRemain?.DressModel;
        }


        private object _markingView;

        public object MarkingView
        {
            get { return _markingView; }
            private set
            {
                if (Equals(_markingView, value)) return;
                _markingView = value;
                RaisePropertyChanged("MarkingView");
            }
        }

        private void MarkingViewModelOnItemMarked(MarkingItem item)
        {
            this.MarkingItem = item;
            // Each marked item is stored and then immediately added to the parent document through
            // its AddCommand.
            _salesReturnDocumentViewModel.AddCommand?.Execute(null);
        }

        public bool OnStartMarking()
        {
            // Reading the property creates the marker if it is missing, so this step also
            // re-creates it after OnStopMarking.
            if (MarkingViewModel == null)
                return false;
            // The marker is set up for sales items, filtered to the current model and tied to the
            // parent's marking session. This requires the instance to have been built with a
            // parent document.
            MarkingViewModel.MarkingRest = false;
            MarkingViewModel.ProductType = MarkingItemProductType.Sale;
            MarkingViewModel.SetFilterByDressModel(FiltredModel);
            MarkingViewModel.MarkingSession = _salesReturnDocumentViewModel.MarkingSession;
            RaisePropertyChanged(() => MarkingView);
            return true;
        }

        public void OnStopMarking()
        {
            // Going through the setter with null stops the reader and detaches the handler. The
            // next access then builds a fresh marker.
            MarkingViewModel = null;
        }

        public bool CanMoveView
        {
            get
            {
                // Without a code, the wizard can move on only once a remain with a model is
                // selected. With a code, it needs a resolved KizEntity.
                if (NoMark)
                    return SelectedRemain?.DressModel != null;
                else
                    return KizEntity != null;
            }
        }

        private RemainsDataModel _selectedRemain;

        public RemainsDataModel SelectedRemain
        {
            get { return _selectedRemain; }
            set
            {
                if (_selectedRemain == value)
                    return;
                _selectedRemain = value;
                RaisePropertyChanged("CanMoveView");
                RaisePropertyChanged("SelectedRemain");
            }
        }

        public ObservableCollection<RemainsDataModel> _modelList;
        public ObservableCollection<RemainsDataModel> RemainList
        {
            get
            {
                if (_modelList == null)
                {
                    // Built once on first read from the filtered remains, keeping only models that
                    // have a GTIN. Later changes in the database are not reflected in this
                    // collection.
                    _modelList = new ObservableCollection<RemainsDataModel>(_database.FilteredRemains
                        .Where(r => !string.IsNullOrEmpty(r.DressModel.GTIN))
                        .Select(r => new RemainsDataModel(r, _database, null, null)));
                }

                return _modelList;
            }
        }

        private void NewRfidTag(string obj)
        {
            // Finds the code whose chip TID matches the read tag and sends its SignNum through
            // KizString validation. An unknown tag is ignored.
            var kiz = ViewModelLocator.Instance.Get<IKIZManager>().KIZList.FirstOrDefault(x => x.SignTID == obj);
            if (kiz != null)
            {
                KizString = kiz.SignNum;
                RaisePropertyChanged(() => KizString);
            }
        }

        #region Commands

        private void NewBarCode(string obj)
        {
            // A scanned barcode is treated as a code string, with the same checks as manual entry.
            KizString = obj;
        }

        private ICommand _newBarcodeCommand;

        public ICommand NewBarcodeCommand
        {
            get { return _newBarcodeCommand; }
            set
            {
                if (_newBarcodeCommand == value) return;
                _newBarcodeCommand = value;
                RaisePropertyChanged("NewBarcodeCommand");

            }
        }

        private ICommand _newRfid;

        public ICommand NewRfid
        {
            get { return _newRfid; }
            private set
            {
                if (_newRfid == value) return;
                _newRfid = value;
                RaisePropertyChanged("NewRfid");
            }
        }

        public ICommand AddKizCommand
        {
            // A new RelayCommand is built each time the property is read.
            get { return new RelayCommand(AddKiz); }
        }

        #endregion


        private bool _isRfidEnable;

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

        public int ScanerTimeOut
        {
            // Read from the settings on every access, so changes to the setting apply without
            // rebuilding this view model.
            get { return ConfigBase<KIZSettings>.Instance.ScanerTimeOut; }
        }
    }
}
