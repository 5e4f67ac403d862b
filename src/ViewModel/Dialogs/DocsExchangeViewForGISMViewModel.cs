/*
 * Drives a dialog that lists documents which can be exchanged with the "Маркировка" system (ГИСМ).
 * Each database document is wrapped in a DocExchangeDataModel row, and every row gets the shared
 * save-to-XML command and the SendDocument callback. When the view model is built, it marks
 * documents left waiting for more than a day as errors. It also subscribes to the marking exchange
 * service, whose events update ExchangeStatus on the dispatcher and save the last exchange time in
 * settings; OnClose unsubscribes. The ShowTrainDialog overloads set an optional exact-type filter,
 * which Docs applies, and then show the dialog.
 */
using System;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.Core.Helpers;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Marking;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class DocsExchangeViewForGISMViewModel : DialogViewModel<IDocsExchangeViewForGISM>
    {
        private readonly IDatabase _database;
        private readonly IMarkingExchangeService _markingExchangeService;
        private readonly IWaitingService _waitingService;
        private readonly IDispatcherService _dispatcherService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IMessageService _messageService;
        private readonly IDocumentWhichCanExchangeProcessService _documentWhichCanExchangeProcessService;
        private readonly ICommand _saveToXmlCommand;
        /// <summary>
        /// Row collection built from the database's DocWhichCanExchangeWithGism, with each
        /// IDocument turned into a row by the factory passed in the constructor.
        /// </summary>
        private readonly SynchronizingCollection<DocExchangeDataModel, IDocument> _docs;
        private readonly INotificationService _notificationService;

        public DocsExchangeViewForGISMViewModel(IDocsExchangeViewForGISM view
            , IDatabase database
            , IMarkingExchangeService markingExchangeService
            , IWaitingService waitingService
            , IDispatcherService dispatcherService
            , IFileDialogService fileDialogService
            , IMessageService messageService
            , IDocumentWhichCanExchangeProcessService documentWhichCanExchangeProcessService
            , INotificationService notificationService
            )
            : base(view)
        {
            _database = database;
            _dispatcherService = dispatcherService;
            _markingExchangeService = markingExchangeService;
            _waitingService = waitingService;
            _fileDialogService = fileDialogService;
            _messageService = messageService;
            _documentWhichCanExchangeProcessService = documentWhichCanExchangeProcessService;
            // Must be assigned before _docs is created, because the row factory reads this field;
            // rows built while the field is still unset would get no save command.
            _saveToXmlCommand = new RelayCommand<DocExchangeDataModel>(SaveToXml);
            // Every row shares the same save command and receives SendDocument as its send action.
            _docs = new SynchronizingCollection<DocExchangeDataModel, IDocument>(_database.DocWhichCanExchangeWithGism, d => new DocExchangeDataModel(d, _saveToXmlCommand, SendDocument));
            _notificationService = notificationService;

            // ExchangeStatus has to exist before UpdateExchangeStatus writes to it. A null postfix
            // is passed because no exchange has run in this session yet.
            ExchangeStatus = new StatusMessage();
            UpdateExchangeStatus(null);

            // Subscribed only after ExchangeStatus exists, since both handlers write to it.
            AttachMarkingExchangeServiceEvents();

            ExchangeWithGISMCommand = new RelayCommand(_documentWhichCanExchangeProcessService.ExchangeWithGISM);
            SelectCommand = new RelayCommand<DocExchangeDataModel>(ViewSelected);
            GetIncomeFromGismCommand = new RelayCommand(() =>
            {
                // The service's End method is handed to GetIncomMessages, which is responsible for
                // closing the waiting indicator that opens here.
                _waitingService.Begin("Обмен с системой \"Маркировка\"", "Пожалуйста, подождите. Получение входящих сообщений из системы \"Маркировка\"", true);
                _markingExchangeService.GetIncomMessages(_waitingService.End);
            });

            // Runs after _docs is filled, because it enumerates Docs. filterType is still null at
            // this point, so every document is checked, not a filtered subset.
            DocSetToErrorAtTimeout();
        }

        /// <summary>
        /// Сбрасывает документы в ошибку, по которым отклики не пришли в течении суток
        /// </summary>
        private void DocSetToErrorAtTimeout()
        {
            try
            {
                // Only documents waiting for a reply (sent, or with a receipt that is not final)
                // are candidates for timing out.
                foreach (var docExchange in Docs.Where(d => d.ExchangeDocument != null &&
                                                            (d.ExchangeDocument.State == MarkirovkaExchangeDocumentStates.WaitingAnswer ||
                                                             d.ExchangeDocument.State == MarkirovkaExchangeDocumentStates.NoCriticalError)))
                {
                    var exchangeDoc = docExchange.ExchangeDocument;
                    if (exchangeDoc == null)
                        continue;

                    // The reply deadline is measured from AcceptTime when it is set, otherwise
                    // from SendingDateTime. Example: sent at 10:00, never accepted, checked at
                    // 10:01 the next day, so 24h01m has passed and the document goes to error.
                    DateTime? errorDate = exchangeDoc.AcceptTime ?? exchangeDoc.SendingDateTime;
                    if (errorDate != null && errorDate.HasValue && IsDateOut(errorDate.Value))
                    {
                        _markingExchangeService.DocToError(exchangeDoc, "Нет ответа больше суток.");
                    }
                }
                // Saved once after the loop, so all DocToError changes are written together. Any
                // exception, including one from DocToError, is only logged, so construction
                // continues.
                _database.SaveChanges();
            }
            catch (Exception exception)
            {
                Log.Write("Ошибка при сбросе в ошибку документов, по которым нет ответа от ГИСМ больше суток.", exception);
            }
        }

        /// <summary>
        /// Возвращает true, если с переданной даты прошло больше суток.
        /// </summary>
        /// <param name="dateTime">Дата, которую надо сравнить с текущим временем.</param>
        /// <returns>True - если с переданной даты прошло больше суток.</returns>
        private bool IsDateOut(DateTime dateTime)
        {
            // Compares elapsed time against 24 hours, not calendar days.
            return DateTime.Now - dateTime > TimeSpan.FromDays(1);
        }

        private void AttachMarkingExchangeServiceEvents()
        {
            if (_markingExchangeService != null)
            {
                _markingExchangeService.DocumentProcessing += MarkingExchangeService_DocumentProcessing;
                _markingExchangeService.DocumentProcessed += MarkingExchangeService_DocumentProcessed;
            }
        }

        /// <summary>
        /// Detaches both handlers so the service stops calling into this dialog after it closes.
        /// </summary>
        protected override void OnClose()
        {
            if (_markingExchangeService != null)
            {
                _markingExchangeService.DocumentProcessing -= MarkingExchangeService_DocumentProcessing;
                _markingExchangeService.DocumentProcessed -= MarkingExchangeService_DocumentProcessed;
            }
            base.OnClose();
        }
        public ICommand ExchangeWithGISMCommand { get; }

        private ICommand _selectCommand;

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value)
                    return;
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        public ICommand GetIncomeFromGismCommand { get; }

        /// <summary>
        /// Opens the positions or document window that matches the row document's runtime type. The
        /// checks are independent ifs, not else-ifs, and an unmatched type or a null row opens
        /// nothing.
        /// </summary>
        private void ViewSelected(DocExchangeDataModel obj)
        {
            if (obj != null)
            {
                if (obj.Document is MarkingSession)
                {
                    ViewModelLocator.Instance.GetInstance<MarkingPositionsViewModel>().ShowAsMain((MarkingSession)obj.Document);
                }

                if (obj.Document is SaleDocument)
                {
                    ViewModelLocator.Instance.GetInstance<SalesPositionsViewModel>().ShowAsMain(((SaleDocument)obj.Document).Positions, obj.Document.DocumentTitle);
                }

                if (obj.Document is MoveDocument)
                {
                    ViewModelLocator.Instance.GetInstance<MovesDocumentViewModel>().ShowAsMain((MoveDocument)obj.Document);
                }

                if (obj.Document is IncomingMoveDocument)
                {
                    ViewModelLocator.Instance.GetInstance<IncomingMovesDocumentViewModel>().ShowAsMain((IncomingMoveDocument)obj.Document, null);
                }


                if (obj.Document is MoveOrderCancelDocument)
                {
                    // Cancel, commit-signs and order-commit documents have no viewer of their own,
                    // so each one opens its Parent incoming move document instead.
                    ViewModelLocator.Instance.GetInstance<IncomingMovesDocumentViewModel>().ShowAsMain(((MoveOrderCancelDocument)obj.Document).Parent, null);
                }

                if (obj.Document is MoveCommitSignsDocument)
                {
                    ViewModelLocator.Instance.GetInstance<IncomingMovesDocumentViewModel>().ShowAsMain(((MoveCommitSignsDocument)obj.Document).Parent, null);
                }

                if (obj.Document is MoveOrderCommitDocument)
                {
                    ViewModelLocator.Instance.GetInstance<IncomingMovesDocumentViewModel>().ShowAsMain(((MoveOrderCommitDocument)obj.Document).Parent, null);
                }
            }
        }

        /// <summary>
        /// Asks the process service to create the XML file; documents that are not
        /// ICanExchangeWithGism are passed as null. If the returned path exists, a save dialog
        /// proposes the same file name, overwrites any existing target, and opens Explorer on the
        /// copy. Cancelling the dialog does nothing.
        /// </summary>
        private void SaveToXml(DocExchangeDataModel dataModel)
        {
            var document = dataModel.Document;
            var file = _documentWhichCanExchangeProcessService.CreateXmlFile(document as ICanExchangeWithGism);

            if (System.IO.File.Exists(file))
            {
                var fileType = new FileType("Файл выгрузки xml (*.xml)", ".xml");
                string defaultFileName = System.IO.Path.GetFileName(file);
                var saveFileDialogResult = _fileDialogService.ShowSaveFileDialog(fileType, defaultFileName);

                if (saveFileDialogResult.IsValid)
                {
                    System.IO.File.Copy(file, saveFileDialogResult.FileName, true);
                    IOHelper.StartExplorerAndSelectFile(saveFileDialogResult.FileName);
                }
            }
            else
            {
                _messageService.ShowError("Файл документа не найден");
            }
        }

        /// <summary>
        /// Marking sessions go through MarkingHelper, which can stop the send; every other document
        /// type goes straight on. Only documents that implement ICanExchangeWithGism are actually
        /// sent.
        /// </summary>
        private void SendDocument(DocExchangeDataModel dataModel)
        {
            var gtinWasNewButUserWantSendNow = true;

            if (dataModel.Document is MarkingSession)
                gtinWasNewButUserWantSendNow = MarkingHelper.GtinWasNewButUserWantSendNowMarkingDocument((MarkingSession)dataModel.Document);

            if (gtinWasNewButUserWantSendNow)
                if (dataModel.Document is ICanExchangeWithGism)
                    _documentWhichCanExchangeProcessService.SendDocument(dataModel.Document as ICanExchangeWithGism);
        }
        
        
        /// <summary>
        /// Null means no filter. Docs compares with GetType() ==, so subclasses of the filter type
        /// are excluded.
        /// </summary>
        private Type filterType = null;

        /// <summary>
        /// Показать диалог сдачи документов в ГИСМ
        /// </summary>
        public void ShowTrainDialog()
        {
            filterType = null;
            // Tells bindings to re-read Docs, so the list shows the new filter before the dialog
            // appears.
            RaisePropertyChanged(() => Docs);
            ShowAsTrainDialog();
        }

        /// <summary>
        /// Показать диалог сдачи документов в ГИСМ (с фильтром по типам документов).
        /// </summary>
        public void ShowTrainDialog(Type docType)
        {
            filterType = docType;
            RaisePropertyChanged(() => Docs);
            ShowAsTrainDialog();
        }

        internal void ShowTrainDialog(ICanExchangeWithGism doc)
        {
            // Searches the unfiltered rows by reference; a document with no row leaves SelectedDoc
            // null. The overload called next then clears any filter.
            SelectedDoc = _docs.FirstOrDefault(x => x.Document == doc);
            ShowTrainDialog();
        }

        /// <summary>
        /// Returns a new lazy query on each read, so the filter is applied when the list is
        /// enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DocExchangeDataModel> Docs
        {
            get
            {
                if (!ReferenceEquals(filterType, null))
                    return _docs.Where(x => x.Document.GetType() == filterType);
                return _docs;
            }
        }

        private DocExchangeDataModel _selectedDoc;

        public DocExchangeDataModel SelectedDoc
        {
            get { return _selectedDoc; }
            set
            {
                if (_selectedDoc == value)
                    return;
                _selectedDoc = value;
                RaisePropertyChanged("SelectedDoc");
            }
        }

        public StatusMessage ExchangeStatus { get; }

        private void MarkingExchangeService_DocumentProcessing(object sender, DocumentExchangeProcessedEventArgs e)
        {
            // Marshalled through the dispatcher because the event may arrive off the UI thread;
            // the message shows the start time of the exchange.
            _dispatcherService.InvokeSilent(() => { ExchangeStatus.Set(StatusType.Info, "Идёт обмен с системой \"Маркировка\" - начат в {0:G}", e.Start); });
        }

        private void MarkingExchangeService_DocumentProcessed(object sender, DocumentExchangeProcessedEventArgs e)
        {
            _dispatcherService.InvokeSilent(() =>
            {
                // Builds the suffix for the status text: 0 documents gives "", 1 gives "с 1
                // документом", and 3 documents with IDs 5, 7, 9 give "с 3 документами №№ 5, 7, 9".
                // IDs are listed only for two or more documents.
                var count = (e.ProcessedDocuments).Count;
                var documentIDs = string.Join(", ", e.ProcessedDocuments.Select(x => x.ID));
                var postfix = "";

                switch (count)
                {
                    case 0:
                        postfix = "";
                        break;
                    case 1:
                        postfix = "с 1 документом";
                        break;
                    default:
                        postfix = string.Format("с {0} документами №№ {1}", count, documentIDs);
                        break;
                }

                SetLastExchangeAndUpdate(e.Finish, postfix);
            });
        }

        /// <summary>
        /// Stores the finish time in settings and saves it, so the last exchange time is kept on
        /// disk, then rebuilds the status line.
        /// </summary>
        private void SetLastExchangeAndUpdate(DateTime? finish, string postfix)
        {
            ConfigBase<KIZSettings>.Instance.LastExchangeWithGISM = finish;
            KIZSettings.Instance.Save();
            UpdateExchangeStatus(postfix);
        }

        /// <summary>
        /// With no stored date the status is Info, "not yet done"; otherwise it is Success, showing
        /// the date and the postfix.
        /// </summary>
        private void UpdateExchangeStatus(string postfix)
        {
            var date = KIZSettings.Instance.LastExchangeWithGISM;

            if (date == null)
            {
                ExchangeStatus.Set(StatusType.Info, "Обмен ещё не выполнялся");
            }
            else
            {
                ExchangeStatus.Set(StatusType.Success, "Последний обмен был выполнен {0:G} {1}", date, postfix);
            }
        }
    }
}
