/*
 * Drives a dialog for marking stock items with KIZ codes. The user picks a model group and one of
 * its stock items, and in some modes also a KIZ entry, then writes an RFID tag (WriteRFID) or
 * binds an existing KIZ (MarkUnify). Either action can be started from a command or from the
 * reader's hardware button. Both actions end in WriteInDB, which adds the item to a lazily created
 * MarkingSession, clears the stock cache and notifies listeners. RaiseUpdatesAfterWrite then
 * refreshes the bound lists and command states. Status and StatusMessage are derived from the
 * current selections on each read, and on close the accumulated session is either sent out or
 * exported to XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.Reporting;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.Core;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    /// <summary>
    /// модель для окна маркирования габаритного товара
    /// </summary>
    public class MarkingViewModel : DialogViewModel<IMarking>
    {
        /// <summary>
        /// True only while OnClose runs. SendToGISM checks it so that it does not close the view
        /// itself when it is already being called from the closing path.
        /// </summary>
        private bool _onClose;

        #region fields

        private readonly IDatabase _database;
        private readonly IMessageService _messageService;
        
        
        /// <summary>
        /// Handed to every RemainsForMarkingDataModel built in Remains, so that picking an item
        /// inside a group calls SelectRemain. It must exist before Remains is first read, which is
        /// why the constructor calls InitCommands.
        /// </summary>
        private ICommand _selectCommand;
        /// <summary>
        /// Built on the first MarkingItems read after a session exists, and set back to null when
        /// MarkingSession is assigned so that it wraps the new session.
        /// </summary>
        private SynchronizingCollection<MarkingItemDataModel, MarkingItem> _markingItems;
        /// <summary>
        /// A null value means the next Remains read rebuilds the groups from the database.
        /// ShowDialog, SetFilterByDressModel and WriteInDB reset it so that counts and filters are
        /// re-applied.
        /// </summary>
        private ICollection<RemainsForMarkingDataModel> _remainsCache;
        /// <summary>
        /// Created by the first WriteInDB call, using the ProductType and MarkingRest in effect at
        /// that moment. Export and send stay disabled while it is null.
        /// </summary>
        private MarkingSession _markingSession;
        /// <summary>
        /// Built on the first PrintingLabels read and kept for the life of the view model.
        /// </summary>
        private List<MenuItem> _printItems;

        #endregion

        #region filters

        private string _searchText;

        /// <summary>
        /// Строка поиска штриход на весах
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Ordinal comparison; setting the same text again raises no notifications.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;

                // Asks bindings to re-read the stock list and the derived status together with the
                // new search text.
                RaisePropertyChanged(() => Remains);
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessage);

                RaisePropertyChanged(() => SearchText);
                
            }
        }

        /// <summary>
        /// Read from the settings on every access, so a changed setting takes effect without
        /// reopening the dialog.
        /// </summary>
        public int ScanerTimeOut { get { return ConfigBase<KIZSettings>.Instance.ScanerTimeOut; } }

        private string _kizSearchString;

        /// <summary>
        /// Receives scanned codes that match the KIZ pattern in NewBarcode, and is cleared after
        /// every successful write or mark.
        /// </summary>
        public string KizSearchString
        {
            get { return _kizSearchString; }
            set
            {
                if (string.Equals(_kizSearchString, value, StringComparison.Ordinal))
                    return;

                _kizSearchString = value;

                RaisePropertyChanged(() => KizSearchString);
            }
        }

        private RemainsForMarkingDataModel _selectedModelTemplate;
        public RemainsForMarkingDataModel SelectedModelTemplate
        {
            get { return _selectedModelTemplate; }
            set
            {
                // Reference comparison, so assigning the same group object again does nothing.
                // This also stops the auto-selection in Remains from raising events on every read.
                if (_selectedModelTemplate == value)
                    return;
                _selectedModelTemplate = value;

                // Both ModelFullName (used when no item is selected) and SelectedInfoString depend
                // on the chosen group.
                RaisePropertyChanged(() => ModelFullName);

                RaisePropertyChanged(() => SelectedInfoString);

                RaisePropertyChanged(() => Remains);
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessage);

                RaisePropertyChanged(() => SelectedModelTemplate);
            }
        }

        private RemainsItemForMarkingDataModel _selectedRemain;
        public RemainsItemForMarkingDataModel SelectedRemain
        {
            get { return _selectedRemain; }
            set
            {
                // Reference check; the same early return keeps repeated auto-selection in Remains
                // from looping through notifications.
                if (_selectedRemain == value)
                {
                    return;
                }
                _selectedRemain = value;

                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessage);
                RaisePropertyChanged(() => ModelFullName);

                RaisePropertyChanged(() => SelectedRemain);
            }
        }

        private KIZEntity _selectedKIZ;
        public KIZEntity SelectedKIZ
        {
            get { return _selectedKIZ; }
            set
            {
                if (_selectedKIZ == value)
                    return;

                _selectedKIZ = value;

                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessage);

                RaisePropertyChanged(() => SelectedInfoString);

                RaisePropertyChanged(() => SelectedKIZ);
            }
        }

        public string ModelFullName
        {
            get
            {
                // A selected stock item wins over the group. If that item has no Item, the helper
                // is called with a null model.
                if (SelectedRemain != null)
                    return ModelsHelper.GetModelFullName(SelectedRemain.Item?.DressModel);
                return SelectedModelTemplate?.ModelFullName;
            }
        }
                

        #endregion

        private string _statusMessage="";

        public MarkingStatus Status
        {
            // Checks run in a fixed order and the first failure decides the result. For example,
            // with no stock and no KIZ entries the result is EndOfModels, not EndOfKIZ. Each
            // branch also stores the matching StatusMessage.
            get
            {
                // Reading Remains may rebuild the cache and auto-select a group or item, so Status
                // can change selections as a side effect.
                if (!Remains.Any())
                {
                    StatusMessage = "Отсутствуют модели для записи";
                    return MarkingStatus.EndOfModels;
                }

                // KIZes queries the database on every access, so this line can run two queries.
                if (KIZes == null || !KIZes.Any())
                {
                    StatusMessage = "Отсутствуют КИЗы для записи";
                    return MarkingStatus.EndOfKIZ;
                }

                if (SelectedRemain == null)
                {
                    StatusMessage = "Выберите модель для записи";
                    return MarkingStatus.SelectModel;
                }

                if (SelectedKIZ == null)
                {
                    StatusMessage = "Выберите КИЗ для записи";
                    return MarkingStatus.SelectKIZ;
                }
                
                StatusMessage = "Всё готово для маркировки";
                return MarkingStatus.DoMarking;
            }
        }

        public string StatusMessage
        {
            get
            {
                // The initial empty message is filled on first read by evaluating Status, whose
                // branches assign the text.
                if (string.IsNullOrEmpty(_statusMessage))
                {
                    // Only the side effect matters; the returned status is discarded.
                    var status = Status;
                }
             
                return _statusMessage;
            }

            set
            {
                // Equal text raises no change, so repeated Status evaluations with an unchanged
                // outcome stay quiet.
                if (string.Equals(_statusMessage, value, StringComparison.Ordinal))
                    return;

                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        public string SelectedInfoString
        {
            get
            {
                string msg;
                // Example: with no group and a KIZ whose SignNum is 5, the result is "Модель: не
                // выбрана.  КИЗ: 5", with two spaces before the KIZ part.
                if (SelectedModelTemplate == null)
                    msg = "Модель: не выбрана.  ";
                else
                    msg = string.Format("Модель: {0}. ", SelectedModelTemplate.ModelName);

                if (SelectedKIZ == null)
                    msg += "КИЗ: не выбран";
                else
                    msg += string.Format("КИЗ: {0}", (object)SelectedKIZ.SignNum);

                return msg;
            }
        }

        /// <summary>
        /// Set for the whole of WriteRFID and MarkUnify. Reader button presses are ignored
        /// meanwhile, so a second press cannot start a nested write.
        /// </summary>
        private bool inProcess;

        private bool _markingRest;
        /// <summary>
        /// False selects RFID tag writing through WriteRFID; true selects marking with
        /// individualised KIZ through MarkUnify. The flag also changes the KIZ source, the
        /// simple-mode rule and which reader events are subscribed in OnLoad.
        /// </summary>
        public bool MarkingRest
        {
            get { return _markingRest; }
            set
            {
                if (_markingRest == value)
                    return;

                _markingRest = value;

                RaisePropertyChanged(() => IsSimpleMarking);
        
                RaisePropertyChanged(() => MarkingRfid);
            
                RaisePropertyChanged(() => KIZes);

                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessage);

                RaisePropertyChanged(() => MarkingRest);


            }
        }

        private MarkingItemProductType _productType;
        public MarkingItemProductType ProductType
        {
            get { return _productType; }
            set
            {
                if (_productType == value)
                    return;

                _productType = value;

                RaisePropertyChanged(() => ProductType);
            }
        }

        private bool isShowKizes;
        public bool IsShowKizes
        {
            get { return isShowKizes; }
            set
            {
                if (isShowKizes == value)
                    return;

                isShowKizes = value;

                RaisePropertyChanged(() => IsSimpleMarking);

                RaisePropertyChanged(() => IsShowKizes);
            }
        }

        public bool IsSimpleMarking
        {
            get
            {

                // In MarkingRest mode simple marking needs both a configured reader URL and the
                // IsSimpleMarkingRest setting. Otherwise it is forced off while KIZ entries are
                // shown and follows the IsSimpleMarking setting. When true, CanWriteRFID no longer
                // requires a selected KIZ.
                if (MarkingRest)
                    return   !string.IsNullOrEmpty(ConfigBase<KIZSettings>.Instance.RfidReaderUrl) && ConfigBase<KIZSettings>.Instance.IsSimpleMarkingRest;
                else
                {
                    if (IsShowKizes)
                        return false;
                    else
                        return ConfigBase<KIZSettings>.Instance.IsSimpleMarking;
                }
            }
        }

        public bool MarkingRfid
        {
            // Always the opposite of MarkingRest; it exists as a separate property so the view can
            // bind to it.
            get { return !MarkingRest; }
        }

        public string FilterStringRemain
        {
            get { return ConfigBase<KIZSettings>.Instance.MarkingFilterStringRemain; }
            set
            {
                // Each change is written to the settings and saved immediately, so the filter
                // persists across sessions.
                if (string.Equals(FilterStringRemain, value, StringComparison.Ordinal))
                    return;

                ConfigBase<KIZSettings>.Instance.MarkingFilterStringRemain = value;
                ConfigBase<KIZSettings>.Instance.Save();
                RaisePropertyChanged(() => FilterStringRemain);
            }
        }



        /// <summary>
        /// Метод возвращает список кизов для записи
        /// </summary>
        public IEnumerable<KIZEntity> KIZes
        {
            get 
            {
                // Not cached: each read asks the manager again, so the list reflects KIZ entries
                // used by earlier writes. The mode picks between the individualised list and the
                // unmarked list.
                if (MarkingRest)
                    return _database.DatabaseManagerFactory.KIZManager.GetUnifyKIZList();

                else
                    return _database.DatabaseManagerFactory.KIZManager.GetUnmarkedKIZList(false);

            }
        }

        /// <summary>
        /// Set by SetFilterByDressModel and cleared by ShowDialog; null means no filter.
        /// </summary>
        private DressModel _modelFilter;

        /// <summary>
        /// Метод возвращает список остатков, подлежащих маркированию
        /// </summary>
        public ICollection<RemainsForMarkingDataModel> Remains
        {
            get
            {
                // Rebuilds only when the cache was reset. Remains are grouped by model name, and
                // the first remain of each group supplies the model and image name. Example:
                // remains of models A, A and B give two groups, A with two items and B with one.
                if (_remainsCache == null)
                {
                    var remains = _database.FilteredRemains.Cast<Remain>();
                    if (_modelFilter != null)
                        remains = remains.Where(x => x.DressModel == _modelFilter);

                    var input = from x in remains
                        group x by x.DressModel.ModelName
                        into g
                        select new RemainsForMarkingDataModel(g.Key,
                            g.First().DressModel,
                            g.First().DressModel.ImageName,
                            g, _selectCommand);
                    // Materialized so that later reads, and the IsSelected flags on items, reuse
                    // the same objects until the next reset.
                    _remainsCache = input.ToList();
                }

                //Устанавливаем SelectedModel, если его нет и там ровно один вариант
                if (_remainsCache != null && _remainsCache.Count == 0)
                {
                    SelectedModelTemplate = null;
                }
                if (_remainsCache != null && _remainsCache.Count == 1)
                {
                    SelectedModelTemplate = _remainsCache.FirstOrDefault();
                    if (SelectedModelTemplate?.Items != null)
                        if (SelectedModelTemplate.Items.Count() == 1)
                            SelectedRemain = SelectedModelTemplate.Items.FirstOrDefault();
                }

                return _remainsCache;
            }
        }

        public IEnumerable<MarkingItemDataModel> MarkingItems
        {
            get
            {
                // Returns null until a session exists, which is why the print command and
                // PrintingLabels check for null before Any.
                if (_markingItems == null && _markingSession != null)
                    _markingItems = new SynchronizingCollection<MarkingItemDataModel, MarkingItem>(
                            _markingSession.MarkingItems,
                            mi => new MarkingItemDataModel(mi));
                return _markingItems;
            }
        }

        #region commands

        private ICommand _newBarcodeCommand;
        public ICommand NewBarcodeCommand
        {
            get { return _newBarcodeCommand; }
            // Private setters: commands are assigned only in InitCommands and change notifications
            // cover that single assignment.
            private set
            {
                if (_newBarcodeCommand == value)
                    return;
                _newBarcodeCommand = value;
                RaisePropertyChanged(() => NewBarcodeCommand);
            }
        }


        private ICommand _writeRFIDCommand;
        public ICommand WriteRFIDCommand
        {
            get { return _writeRFIDCommand; }
            private set
            {
                if (_writeRFIDCommand == value)
                    return;
                _writeRFIDCommand = value;
                RaisePropertyChanged(() => WriteRFIDCommand);
            }
        }


        private ICommand _markingUnifyCommand;
        public ICommand MarkingUnifyCommand
        {
            get { return _markingUnifyCommand; }
            private set
            {
                if (_markingUnifyCommand == value)
                    return;
                _markingUnifyCommand = value;
                RaisePropertyChanged(() => MarkingUnifyCommand);
            }
        }

        /// <summary>
        /// Declared as RelayCommand rather than ICommand so RaiseUpdatesAfterWrite can call
        /// RaiseCanExecuteChanged on it; the same applies to the send and print commands.
        /// </summary>
        private RelayCommand _exportXmlCommand;
        public RelayCommand ExportXmlCommand
        {
            get { return _exportXmlCommand; }
            private set
            {
                if (_exportXmlCommand == value)
                    return;
                _exportXmlCommand = value;
                RaisePropertyChanged(() => ExportXmlCommand);
            }
        }

        private RelayCommand _sendToGismCommand;
        public RelayCommand SendToGISMCommand
        {
            get { return _sendToGismCommand; }
            private set
            {
                if (_sendToGismCommand == value)
                    return;
                _sendToGismCommand = value;
                RaisePropertyChanged(() => SendToGISMCommand);
            }
        }

        private RelayCommand _printAllLabelsCommand;
        public RelayCommand PrintAllLabelsCommand
        {
            get { return _printAllLabelsCommand; }
            private set
            {
                if (_printAllLabelsCommand == value)
                    return;
                _printAllLabelsCommand = value;
                RaisePropertyChanged(() => PrintAllLabelsCommand);
            }
        }
        #endregion

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="view">Представление</param>
        /// <param name="database">База данных</param>
        /// <param name="messageService">Сервис соощений</param>
        public MarkingViewModel(IMarking view, IDatabase database, IMessageService messageService)
            : base(view)
        {
            _database = database;
            _messageService = messageService;
            
            // Set before InitCommands; ShowDialog overwrites it with the caller's product type
            // each time the dialog opens.
            ProductType = MarkingItemProductType.Standard;
            
            InitCommands();

        }

        /// <summary>
        /// Метод обработки закрытия окна 
        /// </summary>
        public void StopReader()
        {
            // Detaches the button handler so presses no longer trigger writes; it does not close
            // the reader, unlike OnClose.
            var reader = ViewModelLocator.Instance.GetInstance<IRfidService>().GetReader(true);
            if (reader != null)
            {
                reader.ButtonPressed -= Reader_ButtonPressed;
            }
        }

        protected override void OnClose()
        {
            // The flag is reset at the end of the method, and SendToGISM reads it while OnClose is
            // still running.
            _onClose = true;

            const string errorMsg = "Ошибка при закрытии формы маркировки. {0}";
            try
            {
                // The handler is only unsubscribed in RFID mode, matching the subscription made in
                // OnLoad.
                if (!this.MarkingRest)
                {
                    var reader = ViewModelLocator.Instance.GetInstance<IRfidService>().GetReader(true);
                    if (reader != null)
                    {
                        reader.ButtonPressed -= Reader_ButtonPressed;
                    }
                }

                // Reader errors are logged and swallowed so the session handling below still runs.
                ViewModelLocator.Instance.GetInstance<IRfidService>().CloseReader();
            }
            catch (Exception ex)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(string.Format(errorMsg, "При закрытии считывателя."), ex);
            }


            // Skipped when closing was started by SendToGISM itself, so the user is not asked
            // again about a document already being sent.
            if (!_sendToGism)
            {
                try
                {
                    if (_markingSession != null)
                    {
                        string s = string.Format("Отправить сейчас документ '{0}' в систему \"Маркировка\"? Ok - да, сейчас. Отмена - отправлю позже.",
                            _markingSession.DocumentTitle);
                        // OK sends the session now; Cancel only exports the XML. Failures in
                        // either path are logged, not rethrown, so closing continues.
                        if (_messageService.ShowOKCancelQuestion(this.View, s))
                            this.SendToGISM();
                        else
                        {
                            MarkingHelper.ExportXml(_markingSession);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write(string.Format(errorMsg, "При сохранении (отправке) документа."), ex);
                }
                
            }

            _onClose = false;

        }

        protected override void OnLoad()
        {
           // Subscribes only in RFID mode; ShowDialog sets MarkingRest before the window loads, so
           // this sees the mode of the current showing.
           if (!this.MarkingRest)
            {
                var reader = ViewModelLocator.Instance.GetInstance<IRfidService>().GetReader(true);
                if (reader != null)
                {

                    reader.ButtonPressed += Reader_ButtonPressed;
                }
            }
        }

        private bool _sendToGism;

        private void Reader_ButtonPressed(object sender, RfidButtonEventArgs e)
        {
            // Presses during an ongoing write or mark are dropped rather than queued.
            if (inProcess)
                return;

            // Only the pressed state triggers work; the release of the same press is ignored.
            if (e.State == ButtonState.Pressed)
            {
                if (MarkingRest)
                {
                    // Dispatcher.Invoke runs the action synchronously on the UI thread, where the
                    // bound properties and dialogs are used.
                    if (MarkingUnifyCommand.CanExecute(null))
                        Application.Current.Dispatcher.Invoke(new Action(this.MarkUnify));
                }
                else
                {
                    if (WriteRFIDCommand.CanExecute(null))
                        Application.Current.Dispatcher.Invoke(new Action(this.WriteRFID));
                }
            }
        }
        #region commands impl

        private void InitCommands()
        {
            // Both write commands share the same precondition. Export and send are enabled once a
            // session exists, and printing is enabled once the session has items.
            _selectCommand = new RelayCommand<RemainsItemForMarkingDataModel>(SelectRemain);
            WriteRFIDCommand = new RelayCommand(WriteRFID, CanWriteRFID);
            MarkingUnifyCommand = new RelayCommand(MarkUnify, CanWriteRFID);
            ExportXmlCommand = new RelayCommand(ExportXmlAndOpenFile, () => _markingSession != null);

            PrintAllLabelsCommand = new RelayCommand(PrintAllLabels, () => MarkingItems != null && MarkingItems.Any());

            // Receives each scanned string; NewBarcode decides whether it is a KIZ code or a stock
            // search.
            NewBarcodeCommand = new RelayCommand<string>(NewBarcode);

            SendToGISMCommand = new RelayCommand(SendToGISM, () => _markingSession != null);

        }

        #endregion

        /// <summary>
        /// Метод выполняет показ диалогового окна
        /// </summary>
        /// <param name="owner">Окно, из которого вызвано данное окно</param>
        /// <param name="markingRest">Режим маркировки</param>
        /// <param name="productType">Тип маркируемого товара</param>
        internal MarkingSession ShowDialog(IView owner, bool markingRest = false, MarkingItemProductType productType = MarkingItemProductType.Standard)
        {
            // Resets per-showing state because the same view model can be shown more than once.
            // Mode and product type are applied before the first message and the title depend on
            // them.
            IsShowKizes = false;


            this.MarkingRest = markingRest;
            this.ProductType = productType;
            // The model filter is cleared and the stock cache is reset here.
            _modelFilter = null;
            _remainsCache = null;

            // Must follow the MarkingRest assignment, because the message is only offered in RFID
            // mode.
            this.ShowFirstMessage();

            string title = null;
            // In MarkingRest mode the title gets a suffix for commissioned goods. In RFID mode a
            // title is only set for commissioned or returned goods and otherwise stays null.
            if (markingRest)
            {
                title = "Маркировка индивидуализированных КИЗ";
                if (productType == MarkingItemProductType.Commissioned)
                    title += " комиссионного товара";

                this.ShowAsTrainDialog(title: title);
            }
            else
            {
                if (productType == MarkingItemProductType.Commissioned)
                    title = "Маркировка КИЗ комиссионого товара";
                else if (productType == MarkingItemProductType.ReturnedWithoutKIZ)
                    title = "Маркировка товара, возвращенного без КИЗ";
                this.ShowAsTrainDialog(title: title);
            }

            

            // Always returns null; the session built during the dialog is available through
            // MarkingSession and the OnItemMarked event.
            return null;
        }

        private void ShowFirstMessage()
        {
            var licenseService = this.GetInstance<ILicenseService>();
            // Nothing is offered when no RFID device is licensed.
            if (!licenseService.IsRfidDeviceLicensed)
                return;


            if (!this.MarkingRest)
            {
                // Offered only once: only in RFID mode, with simple marking off, and only if the
                // message was not shown before.
                if ((!this.IsSimpleMarking) && (!ConfigBase<KIZSettings>.Instance.FirstTimeMarkingMessage))
                {
                    // Without a stored certificate thumbprint the user is offered a KIZ
                    // synchronization first. Simple marking is switched on only if that call
                    // returns true.
                    if (string.IsNullOrEmpty(ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint))
                    {
                        if (ViewCore.YesNoHyperlinkMessageBox("Вы еще ни разу не загружали информацию о КИЗ из системы \"Маркировка\"! \n" +
                                                              "Это позволит Вам использовать более быструю маркировку без ручного выбора номера КИЗ({0}).\n" +
                                                              "Хотите сделать это сейчас и включить быструю маркировку ?",
                                new KeyValuePair<string, string>("читать подробнее",
                                    "http://www.vendor.example/support/%D0%9C%D0%B0%D1%80%D0%BA%D0%B8%D1%80%D0%BE%D0%B2%D0%BA%D0%B0+%D0%B8%D0%B7%D0%B4%D0%B5%D0%BB%D0%B8%D0%B9+%D0%BF%D1%80%D0%B8+%D0%BF%D0%BE%D0%BC%D0%BE%D1%89%D0%B8+%D1%81%D1%82%D0%B0%D1%86%D0%B8%D0%BE%D0%BD%D0%B0%D1%80%D0%BD%D0%BE%D0%B3%D0%BE+RFID/")))

                        {
                            try
                            {
                                // колонка IsSimpleMarking заполняется внутри метода на основании корректного ответа от ГИСМ
                                if (ViewModelLocator.Instance.GetInstance<IMarkingExchangeService>().KIZesSynchronization())
                                    ConfigBase<KIZSettings>.Instance.IsSimpleMarking = true;

                                // Raised whether or not the synchronization succeeded, so the
                                // binding re-reads the setting either way.
                                RaisePropertyChanged(() => IsSimpleMarking);
                            }
                            catch (Exception e)
                            {
                                ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError("Ошибка получения данных!");
                                SingletonBase<KIZApp>.Instance.Log.Write("Ошибка получения данных!", e);
                            }
                        }
                    }
                    else
                    {
                        if (ViewCore.YesNoHyperlinkMessageBox("Теперь Вам стала доступен быстрый механизм маркировки({0})!\n" +
                                                              "Включить быструю маркировку?",
                               new KeyValuePair<string, string>("читать подробнее",
                                    "http://www.vendor.example/support/%D0%9C%D0%B0%D1%80%D0%BA%D0%B8%D1%80%D0%BE%D0%B2%D0%BA%D0%B0+%D0%B8%D0%B7%D0%B4%D0%B5%D0%BB%D0%B8%D0%B9+%D0%BF%D1%80%D0%B8+%D0%BF%D0%BE%D0%BC%D0%BE%D1%89%D0%B8+%D1%81%D1%82%D0%B0%D1%86%D0%B8%D0%BE%D0%BD%D0%B0%D1%80%D0%BD%D0%BE%D0%B3%D0%BE+RFID/")))

                        {
                            // With a thumbprint already stored, simple marking is switched on
                            // directly when the user agrees.
                            ConfigBase<KIZSettings>.Instance.IsSimpleMarking = true;
                            RaisePropertyChanged(() => IsSimpleMarking);
                        }
                    }


                    //запоминаем, что сообщение выводилось
                    ConfigBase<KIZSettings>.Instance.FirstTimeMarkingMessage = true;
                    // The flag is saved whatever the user answered, so the question never returns
                    // once this branch is reached.
                    ConfigBase<KIZSettings>.Instance.Save();
                }
            }
        }

        public void SetFilterByDressModel(DressModel model)
        {
            // A null model removes the filter. Clearing the cache makes the next Remains read
            // apply the new filter.
            _modelFilter = model;
            _remainsCache = null;
            RaiseUpdatesAfterWrite();
        }

        #region impl

        private void SendToGISM()
        {

            // Prevents OnClose, which runs when this method closes the view, from asking about
            // sending again; finally clears it even if sending throws.
            _sendToGism = true;
            try
            {
            
                // If the helper returns false, nothing is exported or sent and the dialog stays
                // open.
                if (MarkingHelper.GtinWasNewButUserWantSendNowMarkingDocument(_markingSession))
                {

                    string filePath = MarkingHelper.ExportXml(_markingSession);
                    if (File.Exists(filePath))
                    {
                        // When called from OnClose the view is already closing, so it is not
                        // closed a second time.
                        if (!_onClose)
                            this.ViewCore.Close();

                        // The exported file is read back and its text is sent along with the
                        // session before the exchange dialog is shown for it.
                        string xmlData = File.ReadAllText(filePath);
                        this.GetInstance<ProcessGtinOnlineViewModel>().SendDocToGISM(xmlData, _markingSession);
                        this.GetInstance<DocsExchangeViewForGISMViewModel>().ShowTrainDialog(_markingSession);
                    }
                    else
                    {
                        _messageService.ShowError("Ошибка при экспорте - файл не создан");
                   
                    }
                }
            }
            finally
            {
                _sendToGism = false;
            }
        }

        private void SelectRemain(RemainsItemForMarkingDataModel selected)
        {
            // Clears the IsSelected flags across all groups so that only the new item stays
            // highlighted. The selected argument must not be null.
            ClearSelectedRemains();
            selected.IsSelected = true;
            SelectedRemain = selected;
        }

        private void ClearSelectedRemains()
        {
            // Reading Remains here may rebuild the cache and run its auto-selection. ToList is
            // needed because ForEach is a List method.
            Remains.SelectMany(x => x.Items)
                .Where(x => x.IsSelected)
                .ToList().ForEach(x =>
                {
                    x.IsSelected = false;
                }); 
        }

        private void NewBarcode(string obj)
        {
            // Matches two uppercase letters, six hex digits and ten hex digits joined by hyphens,
            // such as AB-0123AF-0123456789. Such codes go to KizSearchString; everything else goes
            // to SearchText.
            if (Regex.IsMatch(obj, @"^([A-Z]){2}\-([A-F0-9]){6}\-([A-F0-9]){10}$"))
                KizSearchString = obj;
            else
                SearchText = obj;


        }

        bool CanWriteRFID()
        {
            // Requires a selected stock item with a non-empty GTIN, plus a selected KIZ unless
            // simple marking is on. The same check guards both write commands and the button path.
            return (SelectedRemain != null) &&
                    (!string.IsNullOrEmpty(SelectedRemain.GTIN)) &&
                    ((IsSimpleMarking || (SelectedKIZ != null)));
        }





        void WriteRFID()
        {
            inProcess = true;
            try
            {
                StatusMessage = "Запущен процесс записи. Поднесите КИЗ к считывателю.";

                // Selections are captured before the blocking write so the result is recorded
                // against what was chosen when the write started.
                var wantedKIZ = SelectedKIZ;
                var wantedRDM = SelectedRemain;



                // The GTIN is taken from the item's model, not from the SelectedRemain.GTIN
                // checked in CanWriteRFID.
                string wantedGTIN = wantedRDM.Item.DressModel.GTIN;


                // In simple mode no KIZ is passed; the returned entity describes the tag that was
                // actually written, so it, not wantedKIZ, is recorded.
                var kiz = ViewModelLocator.Instance.GetInstance<ReaderWritingViewModel>().Write(
                                            wantedGTIN,
                                            (IsSimpleMarking) ? null : wantedKIZ,                 /*в режиме простой маркировки кой тег нам разница*/
                                            ViewCore); 

            if (kiz != null)
            {
                string mes = string.Format("Успешно записан КИЗ № {0}", kiz.SignNum);

                WriteInDB(kiz, wantedRDM);

                // The item is deselected only when it has no unmarked units left; otherwise it
                // stays selected for the next write.
                if (wantedRDM != null && wantedRDM.UnmarkedCount == 0)
                {
                    ClearSelectedRemains();
                    SelectedRemain = null;
                }
                SelectedKIZ = null;
                KizSearchString = "";

                // Assigned after the clearing setters, which raise Status and StatusMessage, so
                // the success text remains the latest message.
                StatusMessage = mes;

                RaiseUpdatesAfterWrite();

            }
            else
            {
                // In simple mode wantedKIZ is null, so the number in the message is empty.
                StatusMessage = string.Format("Запись КИЗ №{0} не выполнена!", wantedKIZ?.SignNum);
            }
            }
            finally
            {
                inProcess = false;
            }
        }


        void MarkUnify()
        {
            inProcess = true;
            try
            {
                var kiz = SelectedKIZ;

                // In simple mode the selected KIZ is replaced by the entity whose SignTID equals
                // the TID read from the tag. If the read returns null, the failure is logged and
                // the previously selected KIZ is kept.
                if (IsSimpleMarking)
                {
                    //для простой маркировки нам надо прочить кизы.
                    var resultKiz = ViewModelLocator.Instance.GetInstance<ReaderReadingViewModel>().Read(ViewCore, false, true, true, false);

                    if (resultKiz == null)
                    {
                        SingletonBase<KIZApp>.Instance.Log.Write(
                            "MarkUnify() IsSimpleMarking error - resultKiz is null");
                    }
                    else
                    {
                        
                        // Yields null when no stored KIZ has that TID, which leads to the error
                        // message below.
                        kiz = _database.KIZEntities.FirstOrDefault(x => x.SignTID == resultKiz.RfidTag.TID.BinaryString);

                    }
                }


                if (kiz != null)
                {
                    string mes = string.Format("Успешно маркирован КИЗ № {0}", kiz.SignNum);

                    // Unlike WriteRFID, the current SelectedRemain is used directly rather than a
                    // snapshot.
                    WriteInDB(kiz, SelectedRemain);

                    if (SelectedRemain != null && SelectedRemain.UnmarkedCount == 0)
                    {
                        ClearSelectedRemains();
                        SelectedRemain = null;
                    }
                    SelectedKIZ = null;
                    KizSearchString = "";

                    StatusMessage = mes;

                    RaiseUpdatesAfterWrite();
                }
                else
                {
                    _messageService.ShowError("Не удалось найти КИЗ для маркировки");
                }
            }
            finally
            {
                inProcess = false;
            }

        }

  public MarkingSession MarkingSession
        {
            get { return _markingSession; }
            set
            {
                // Reference check; assigning a new session drops the wrapped item list so it is
                // rebuilt from the new session's items.
                if (_markingSession == value) return;

                _markingSession = value;
                _markingItems = null;
                RaisePropertyChanged(() => MarkingItems);
                RaisePropertyChanged(() => PrintingLabels);

                RaisePropertyChanged(() => MarkingSession);
            }
        }

        private void WriteInDB(KIZEntity selectedKIZ, RemainsItemForMarkingDataModel selectedRemainDataModel)
        {
            // Assigns the field directly, so the MarkingSession setter and its notifications are
            // bypassed. RaiseUpdatesAfterWrite later covers MarkingItems.
            if (_markingSession == null)
                _markingSession = new MarkingSession(ProductType) { MarkingRest = MarkingRest };

            // Adds the session to the database set on the first write only; later writes find it
            // already present.
            if (!_database.MarkingSessions.Contains(_markingSession))
                _database.MarkingSessions.Add(_markingSession);

            // The data model must not be null; both callers only reach this point after
            // CanWriteRFID or an explicit check.
            var remain = selectedRemainDataModel.Item;
            var markingItem = _database.DatabaseManagerFactory.MarkingManager.MarkItem(_markingSession, remain, selectedKIZ, ProductType);

            // The setting is read on every call, so toggling IsPrintLabelAfteMarking affects the
            // next mark immediately. Only the newly created item is printed.
            if (ConfigBase<KIZSettings>.Instance.IsPrintLabelAfteMarking)
            {
                PrintLabelHelper.PrintAllLabels(null, new[] {new MarkingItemDataModel(markingItem)}, false);
                
            }
            

            // Forces the next Remains read to rebuild the groups with updated unmarked counts.
            _remainsCache = null;

            // Invoked synchronously with the new item after the database call and any label
            // printing.
            if (this.OnItemMarked != null)
                this.OnItemMarked(markingItem);
        }

        public event OnItemMarked OnItemMarked;

        /// <summary>
        /// Called after every write and filter change. It refreshes the lists and re-evaluates the
        /// export, send and print commands, because they depend on the session and its items.
        /// </summary>
        private void RaiseUpdatesAfterWrite()
        {
            // Because the cache was just cleared, bindings that re-read Remains get freshly built
            // groups, and the auto-selection runs again.
            RaisePropertyChanged(() => Remains);
            RaisePropertyChanged(() => KIZes);
            RaisePropertyChanged(() => MarkingItems);
            ExportXmlCommand.RaiseCanExecuteChanged();
            SendToGISMCommand.RaiseCanExecuteChanged();
            PrintAllLabelsCommand.RaiseCanExecuteChanged();
        }



        void ExportXmlAndOpenFile()
        {
            MarkingHelper.ExportXmlAndOpenFile(_markingSession);
        }

        #endregion

        #region Печать

        public bool IsPrintLabelAfteMarking
        {
            get { return ConfigBase<KIZSettings>.Instance.IsPrintLabelAfteMarking; }
            set
            {
                // Each change is saved to the settings at once; WriteInDB reads the setting
                // directly.
                if (IsPrintLabelAfteMarking == value)
                    return;
            
                ConfigBase<KIZSettings>.Instance.IsPrintLabelAfteMarking = value;
                ConfigBase<KIZSettings>.Instance.Save();

                RaisePropertyChanged(() => IsPrintLabelAfteMarking);
                
                RaisePropertyChanged(() => IsPrintLabelAfteMarking);
            }
        }


        void PrintAllLabels()
        {
            // Prints every item of the current session; the command is disabled while that list is
            // null or empty.
            PrintLabelHelper.PrintAllLabels(null, MarkingItems);
        }

        public List<MenuItem> PrintingLabels
        {
            get
            {
               // The menu list is created once, but both callbacks read MarkingItems when invoked,
               // so they act on the current session's items.
               return
                    _printItems ??
                    (_printItems = MarkingHelper.GetPrintingLabelsList(e=>
                    {
                        PrintLabelHelper.PrintAllLabels(e,MarkingItems);
                    },
                        d => MarkingItems != null && MarkingItems.Any()));

            } 
        }

        #endregion
    }
}
