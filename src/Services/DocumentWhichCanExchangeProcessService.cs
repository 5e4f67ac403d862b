/*
 * Turns documents that can be exchanged with the "Маркировка" system into exported XML text, hands
 * that text to the marking exchange service, and then runs a manual exchange behind a waiting
 * dialog. The constructor fills a table that maps each DocumentType to a builder. Each builder
 * casts the document to its concrete type, gets a GLN from GlnHelper and calls the matching
 * IExportService method, which yields a file path or null. GetXmlBody runs the builder, requires
 * the file to exist and reads its text. CreateDocument passes that text to CreateAndSendDocument.
 * SendDocument and SendDocuments first check the state of the document's last exchange document to
 * decide whether a new one is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.Warehouse;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using System.IO;

namespace Alnotor.RFID.KIZ.WPF.Services {
    public class DocumentWhichCanExchangeProcessService : IDocumentWhichCanExchangeProcessService, INeedStartup {
        private const string NotSupportedExceptionMessage =
            "Для создания документа необходимо, чтобы он имел конкретный тип";

        private readonly IExportService _exportService;
        private readonly IMarkingExchangeService _markingExchangeService;
        private readonly IWaitingService _waitingService;

        /// <summary>
        /// Dispatch table from document type to XML builder; the constructor insists every
        /// DocumentType value has an entry.
        /// </summary>
        private readonly Dictionary<DocumentType, Func<ICanExchangeWithGism, string>> CreateXmlFileSwitch =
            new Dictionary<DocumentType, Func<ICanExchangeWithGism, string>>();

        public DocumentWhichCanExchangeProcessService(IExportService exportService,
            IMarkingExchangeService markingExchangeService, IWaitingService waitingService) {
            _exportService = exportService;
            _markingExchangeService = markingExchangeService;
            _waitingService = waitingService;

            CreateXmlFileSwitch[DocumentType.Marking] = CreateXmlMarking;
            CreateXmlFileSwitch[DocumentType.RepeatMarking] = CreateXmlMarking;
            CreateXmlFileSwitch[DocumentType.Recode] = CreateXmlMarking;
            CreateXmlFileSwitch[DocumentType.Sale] = CreateXmlSale;
            // None and Query are mapped to a builder that throws, so they pass the completeness
            // check but fail with NotSupportedException when an export is attempted.
            CreateXmlFileSwitch[DocumentType.None] = ThrowCreateXml;
            CreateXmlFileSwitch[DocumentType.KIZReject] = CreateXmlKIZReject;
            CreateXmlFileSwitch[DocumentType.KIZRejectMarked] = CreateXmlKIZRejectMarked;
            CreateXmlFileSwitch[DocumentType.SaleReturn] = CreateXmlSaleReturn;
            CreateXmlFileSwitch[DocumentType.Move] = CreateXmlMove;
            CreateXmlFileSwitch[DocumentType.Query] = ThrowCreateXml;
            CreateXmlFileSwitch[DocumentType.MoveCommitSigns] = CreateXmlMoveCommitSigns;
            CreateXmlFileSwitch[DocumentType.MoveOrderCommit] = CreateXmlMoveOrderCommit;
            CreateXmlFileSwitch[DocumentType.MoveOrderCancel] = CreateXmlMoveOrderCancel;
            CreateXmlFileSwitch[DocumentType.Remarking] = CreateXmlRemarking;

            // Completeness check: if a DocumentType value has no mapping, constructing the service
            // throws NotImplementedException listing the missing values joined by "; ".
            var notImplementedDocumentType = ((DocumentType[]) Enum.GetValues(typeof(DocumentType)))
                .Where(x => !CreateXmlFileSwitch.Keys.Contains(x)).ToArray();

            if (notImplementedDocumentType.Any()) {
                var notImplementedDocumentTypeString = string.Join("; ", notImplementedDocumentType);

                throw new NotImplementedException("Не реализована поддержка типов: " +
                                                  notImplementedDocumentTypeString);
            }
        }

        public void SendDocument(ICanExchangeWithGism document) {
            FixExchangeDocumentStatus(document);

            ExchangeWithGISM();
        }

        /// <summary>
        /// Each document goes through the state check in array order, but the explicit exchange
        /// runs once after all of them.
        /// </summary>
        public void SendDocuments(params ICanExchangeWithGism[] documents) {
            foreach (var d in documents) {
                FixExchangeDocumentStatus(d);
            }

            ExchangeWithGISM();
        }

        /// <summary>
        /// Decides by the state of LastExchangeDocument. With no previous exchange document, a new
        /// one is created and sent. State None is only switched to NeedToSend and no new document
        /// is created. NeedToSend, Posted, Processing, ObtainingStatus and GetReceipt count as in
        /// progress, so the attempt is logged and skipped. Any other state leads to a new exchange
        /// document.
        /// </summary>
        private void FixExchangeDocumentStatus(ICanExchangeWithGism document) {
            var needSend = false;

            if (document.LastExchangeDocument != null) {
                var lastExchangeDocument = document.LastExchangeDocument;
                if (lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.None) {
                    document.LastExchangeDocument.State = MarkirovkaExchangeDocumentStates.NeedToSend;
                }
                else if (lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.NeedToSend ||
                         lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.Posted ||
                         lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.Processing || 
                         lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.ObtainingStatus || 
                         lastExchangeDocument.State == MarkirovkaExchangeDocumentStates.GetReceipt)
                {
                    KIZApp.Instance.Log.Write("Попытка повторно отправить документ в недопустимом для этого состоянии");

                    return;
                }
                else {
                    needSend = true;
                }
            }
            else {
                needSend = true;
            }

            if (needSend) {
                CreateAndSendExchangeDocument(document);
            }
        }

        /// <summary>
        /// Opens a closable waiting dialog and starts a manual exchange. The dialog is closed only
        /// when ManualExchange invokes the callback.
        /// </summary>
        public void ExchangeWithGISM() {
            _waitingService.Begin("Обмен с системой \"Маркировка\"", "Пожалуйста, подождите. Выполняется обмен с системой \"Маркировка\"", canClose: true);
            _markingExchangeService.ManualExchange(() => 
            {
                _waitingService.End();
            });
        }

        private string ThrowCreateXml(ICanExchangeWithGism arg) {
            throw new NotSupportedException(NotSupportedExceptionMessage);
        }

        /// <summary>
        /// Serves Marking, RepeatMarking and Recode. Returns null, with no file, when the session
        /// has no rows or no GLN is available; the local named gtin receives the GLN.
        /// </summary>
        private string CreateXmlMarking(ICanExchangeWithGism doc) {
            var document = Cast<MarkingSession>(doc);

            if (document.RowCount == 0) {
                return null;
            }

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.Export(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        /// <summary>
        /// Same pattern as marking: an empty sale document or a missing GLN gives null.
        /// </summary>
        private string CreateXmlSale(ICanExchangeWithGism doc) {
            var document = Cast<DB.Sales.SaleDocument>(doc);

            if (document.RowCount == 0) {
                return null;
            }

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportSales(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        /// <summary>
        /// An empty move document or a missing GLN gives null instead of a path.
        /// </summary>
        private string CreateXmlMove(ICanExchangeWithGism doc) {
            var document = Cast<MoveDocument>(doc);

            if (document.RowCount == 0) {
                return null;
            }

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportMoves(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        /// <summary>
        /// Unlike marking, sale and move, this builder and the ones below do no row-count check;
        /// only a missing GLN yields null.
        /// </summary>
        private string CreateXmlMoveCommitSigns(ICanExchangeWithGism doc) {
            var document = Cast<MoveCommitSignsDocument>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportMoveCommitSigns(gtin, KIZApp.Instance.ExportTemplatesFolder,
                KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlMoveOrderCommit(ICanExchangeWithGism doc) {
            var document = Cast<MoveOrderCommitDocument>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportMoveOrderCommit(gtin, KIZApp.Instance.ExportTemplatesFolder,
                KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlMoveOrderCancel(ICanExchangeWithGism doc) {
            var document = Cast<MoveOrderCancelDocument>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportMoveOrderCancel(gtin, KIZApp.Instance.ExportTemplatesFolder,
                KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlRemarking(ICanExchangeWithGism doc) {
            var document = Cast<DB.Sales.GISM.SignDetail>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportSignDetail(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlKIZReject(ICanExchangeWithGism doc) {
            var document = Cast<DB.KIZ.RejectKizDocument>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportKIZReject(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlKIZRejectMarked(ICanExchangeWithGism doc) {
            var document = Cast<DB.KIZ.RejectMarkedKizDocument>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportKIZRejectMarked(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        private string CreateXmlSaleReturn(ICanExchangeWithGism doc) {
            var document = Cast<DB.Sales.GISM.ReturnSigns>(doc);

            string gtin;
            if (!GlnHelper.TryGetGlnForMarking(out gtin)) {
                return null;
            }

            return _exportService.ExportSaleReturn(gtin, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, document);
        }

        /// <summary>
        /// Guards against a document whose DocumentType does not match its runtime class, for
        /// example a Sale-typed document that is not a SaleDocument. A null argument also fails the
        /// is-test and throws NotSupportedException.
        /// </summary>
        private T Cast<T>(ICanExchangeWithGism doc) where T : ICanExchangeWithGism {
            if (!(doc is T)) {
                throw new NotSupportedException("Тип не поддерживается");
            }

            return (T) doc;
        }

        /// <summary>
        /// needSend is forwarded unchanged to the exchange service; the XML body is built before
        /// the exchange document exists.
        /// </summary>
        private MarkirovkaExchangeDocument CreateDocument(ICanExchangeWithGism parent, bool needSend) {
            var body = GetXmlBody(parent);

            var mDocument = _markingExchangeService.CreateAndSendDocument(body, parent, needSend);

            return mDocument;
        }

        /// <summary>
        /// A builder that returned null, from an empty document or a missing GLN, fails
        /// File.Exists. Such a document therefore surfaces here as InvalidOperationException, not
        /// as a silent skip.
        /// </summary>
        private string GetXmlBody(ICanExchangeWithGism doc) {
            var func = CreateXmlFileSwitch[doc.DocumentType];

            var pathToFile = func(doc);

            if (!File.Exists(pathToFile)) {
                throw new InvalidOperationException("Ошибка при экспорте - файл не создан");
            }

            return File.ReadAllText(pathToFile);
        }

        /// <summary>
        /// Returns the builder's path as is, possibly null, without the existence check that
        /// GetXmlBody applies.
        /// </summary>
        public string CreateXmlFile(ICanExchangeWithGism doc)
        {
            Assert.ThatAgrumentNotNull(() => doc);
            var documentType = doc.DocumentType;

            return CreateXmlFileSwitch[documentType](doc);
        }

        /// <summary>
        /// Builds the exchange document with needSend false and starts no exchange.
        /// </summary>
        public MarkirovkaExchangeDocument CreateExchangeDocument(ICanExchangeWithGism doc) {
            return CreateDocument(doc, false);
        }

        /// <summary>
        /// Passes needSend true and starts an exchange at once. Through SendDocument this is
        /// followed by a second ExchangeWithGISM call.
        /// </summary>
        public MarkirovkaExchangeDocument CreateAndSendExchangeDocument(ICanExchangeWithGism doc) {
            var exchangeDocument = CreateDocument(doc, true);

            ExchangeWithGISM();

            return exchangeDocument;
        }
    }
}
