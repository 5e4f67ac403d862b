/*
 * Sends XML documents to the marking system (ГИСМ), collects their receipts and keeps each
 * document's exchange state in the database; it also merges KIZ lists from that system into local
 * entities and creates product models for unknown GTINs. AddDocument writes a document's XML file
 * and stores its record. A ProcessCollectionWatcher then hands pending documents to
 * ProcessDocumentsAuto and ProcessDocuments, which process the incoming queue, send with
 * SendDocument and poll with GetTicket. GetTicket moves each document to Sucess, Rejected or
 * NoCriticalError through DocToSuccess, DocToError and DocToWaiting, and IncrAttempts caps the
 * retries. Database edits during a pass mostly go through _dispatcherService. The manual-exchange
 * flag, request counter and finish callback are shared by ManualExchange, the watcher filter and
 * FinishManualExchange, and the watcher only exists once the database has loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Alnotor.Core;
using Alnotor.Core.Collections;
using Alnotor.Core.Helpers;
using Alnotor.Core.Xml;
using Alnotor.RFID.DecodingHelpers;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.HardTypes;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.IO.Markirovka;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Resources;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    using SingletonBase = Alnotor.Core.SingletonBase<KIZApp>;

    /// <summary>
    /// Both Singleton attributes use the key "ExchangeWithSystem", one for IMarkingExchangeService
    /// and one for INeedStartup, so this one class is named for both roles.
    /// </summary>
    [Singleton(typeof(IMarkingExchangeService), "ExchangeWithSystem")]
    [Singleton(typeof(INeedStartup), "ExchangeWithSystem")]
    public class MarkingExchangeService : IMarkingExchangeService, INeedStartup
    {
        /// <summary>
        /// Cap used by IncrAttempts, which reads the count before incrementing it, so a document
        /// counted up from 0 is rejected on the 102nd call, when the old value 101 exceeds 100.
        /// KIZesSynchronization also multiplies by it to turn a counter into a percentage.
        /// </summary>
        private const int MaxTrying = 100;
        /// <summary>
        /// One minute in milliseconds. It is passed to the watcher as its interval and is also the
        /// delay before the first automatic start in DatabaseLoaded.
        /// </summary>
        private const int BackgroundTimerInterval = 60 * 1000;
        /// <summary>
        /// Prefix shared by the stored outgoing document files, their ticket files and their
        /// send-reply files; see both GetFilePath overloads.
        /// </summary>
        private const string DocPrefix = "DocToGISM";
        private const int ManualExchangeTimeoutMs = 5 * 60 * 1000;

        /// <summary>
        /// Injected once by the constructor; most database writes made during an exchange pass go
        /// through _dispatcherService.InvokeSilent, not straight to _database.
        /// </summary>
        private readonly IDatabase _database;
        private readonly IMarkingInteractionService _markingInteractionService;
        private readonly IMarkingWebInteractionService _markingWebInteractionService;
        private readonly INotificationService _notificationService;
        private readonly IWaitingService _waitingService;
        private readonly IDispatcherService _dispatcherService;
        private readonly IMarkingQueueService _markingQueueService;
        private readonly System.Waf.Applications.Services.IMessageService _messageService;


        /// <summary>
        /// Set by ManualExchange and cleared only by FinishManualExchange. While it is set, the
        /// watcher filter and ProcessDocumentsAuto let a pass run even with GISMAutoExchange off.
        /// </summary>
        private bool _manualExchangeInActive = false;
        // The number of the latest "exchange now" request.
        private int _manualExchangeRequest;
        /// <summary>
        /// Raised by each ProcessDocuments pass after the incoming-queue step and before sending,
        /// with the start time and a copy of the pass's document list.
        /// </summary>
        public event EventHandler<DocumentExchangeProcessedEventArgs> DocumentProcessing;
        /// <summary>
        /// Raised from ProcessDocuments' finally block, so it fires even when the pass throws. It
        /// carries the start and finish times, a copy of the documents and the collected error
        /// messages joined by newlines, which is empty when there were none.
        /// </summary>
        public event EventHandler<DocumentExchangeProcessedEventArgs> DocumentProcessed;
        /// <summary>
        /// Callback from the latest ManualExchange call. A newer call replaces an older one, so
        /// only the latest callback is invoked, once, by FinishManualExchange.
        /// </summary>
        private Action _manualExchangeFinished;

        /// <summary>
        /// Null until DatabaseLoaded runs. ManualExchange and the short CreateAndSendDocument call
        /// BeginStart on it, so they need the database to have loaded first.
        /// </summary>
        private ProcessCollectionWatcher<MarkirovkaExchangeDocument> _watcher;

        public MarkingExchangeService(IDatabase database, IMarkingWebInteractionService markingWebInteractionService,
            IMarkingInteractionService markingInteractionService, IDispatcherService dispatcherService, INotificationService notificationService,
            IWaitingService waitingService, IMarkingQueueService markingQueueService, System.Waf.Applications.Services.IMessageService messageService)
        {
            this._database = database;
            this._markingInteractionService = markingInteractionService;
            this._markingWebInteractionService = markingWebInteractionService;
            this._notificationService = notificationService;
            this._waitingService = waitingService;
            this._dispatcherService = dispatcherService;
            this._markingQueueService = markingQueueService;
            this._messageService = messageService;

            // Setup needs the loaded document collection, so it runs at once if the database is
            // ready and otherwise waits for the Loaded event.
            if (_database.IsLoaded)
            {
                DatabaseLoaded(_database, EventArgs.Empty);
            }
            else
            {
                _database.Loaded += DatabaseLoaded;
            }
        }

        private void DatabaseLoaded(object sender, EventArgs e)
        {
            // The filter reads both flags on every check. A document qualifies only while auto
            // exchange is on or a manual exchange is active, and only in one of the four states
            // that still need work, so Sucess and Rejected documents are never picked up again.
            // Matching documents go to ProcessDocumentsAuto.
            _watcher = new ProcessCollectionWatcher<MarkirovkaExchangeDocument>(_database.MarkirovkaExchangeDocuments,
                BackgroundTimerInterval, d => (ConfigBase<KIZSettings>.Instance.GISMAutoExchange || _manualExchangeInActive) &&
                (d.State == MarkirovkaExchangeDocumentStates.NotProcessed || d.State == MarkirovkaExchangeDocumentStates.SystemFailure
                || d.State == MarkirovkaExchangeDocumentStates.WaitingAnswer
                || d.State == MarkirovkaExchangeDocumentStates.NoCriticalError),
                ProcessDocumentsAuto);

            // Only auto exchange starts the watcher here, after a one-minute delay. With it off,
            // the watcher starts only through ManualExchange or the short CreateAndSendDocument.
            if (Alnotor.Core.ConfigBase<KIZSettings>.Instance.GISMAutoExchange)
            {
                _watcher.BeginStartAfter(BackgroundTimerInterval);
            }
        }

        /// <summary>
        /// Polls the receipt for a document that has already been sent. It fills a request template
        /// and sends it. If the reply differs from the last one seen, it stores the reply as a new
        /// ticket and file, then parses it to move the document on. The thumbprint is passed by
        /// ref, so any change the interaction service makes to it carries over to later calls in
        /// the same pass.
        /// </summary>
        private void GetTicket(MarkirovkaExchangeDocument doc, ref string thumbprint)
        {
            string input_id = doc.Input_id;
            string session_ui = doc.Session_ui;
            // GLNForMarking takes priority; the general GLN is used only when it is null or empty.
            var senderGln = Alnotor.Core.ConfigBase<KIZSettings>.Instance.GLNForMarking;
            if (string.IsNullOrEmpty(senderGln))
            {
                senderGln = Alnotor.Core.ConfigBase<KIZSettings>.Instance.GLN;
            }

            // Both ids come from the success reply that SendDocument stored. This throw happens
            // before the try block, so it leaves GetTicket and ProcessException only logs it; no
            // attempt is counted.
            if (string.IsNullOrEmpty(input_id) || string.IsNullOrEmpty(session_ui))
            {
                throw new Exception("input_id or session_ui is incorrect");
            }

            // The template is read from resources, and its ##sender_gln##, ##session_ui## and
            // ##input_id## placeholders are replaced by plain text substitution.
            string requestResultTemplate = Alnotor.Core.Helpers.ResourcesHelper.GetAsString(System.Reflection.Assembly.GetCallingAssembly(), "Alnotor.RFID.KIZ.WPF.Xml.RequestQueryResult.xml");
            requestResultTemplate = requestResultTemplate
                .Replace("##sender_gln##", senderGln)
                .Replace("##session_ui##", session_ui)
                .Replace("##input_id##", input_id);

            string response = "";
            try
            {
                response = _markingInteractionService.CommunicateMessageRX(requestResultTemplate, ref thumbprint);

                // The raw reply text is hashed to spot a receipt identical to the previous one; an
                // equal hash means no new ticket is created.
                var hashOfResponse = response.GetHashCode();
                // Example: the server returns the same reply twice. The second time, no ticket or
                // file is written, and an attempt is counted unless the document is
                // NoCriticalError, so repeated identical replies to a NoCriticalError document do
                // not use up attempts.
                if (doc.LastTicketHash == hashOfResponse)
                {
                    if (doc.State != MarkirovkaExchangeDocumentStates.NoCriticalError)
                    {
                        IncrAttempts(doc);
                        SaveChanges();
                    }

                    return;
                }

                // The hash is recorded before parsing. A reply that fails to parse is therefore
                // not parsed again when it comes back unchanged; those repeats take the equal-hash
                // branch above.
                doc.LastTicketHash = hashOfResponse;
                XDocument docResponse = XDocument.Parse(response);

                // Created only once the reply has parsed as XML. Content errors found later inside
                // the dispatcher call still leave this saved ticket, which the inner catch marks
                // Undefined.
                MarkirovkaExchangeDocumentTicket ticket = new MarkirovkaExchangeDocumentTicket(doc);
                doc.Tickets.Add(ticket);

                SaveChanges();

                // Built after the save above, and the name includes ticket.ID. Example: DocID 42
                // with ticket ID 7 gives DocToGISM_42_Ticket7.xml.
                string responseFilePath = GetFilePath(ticket);
                docResponse.Save(responseFilePath);

                // Ticket and document changes and the notifications are all made inside this
                // dispatcher call, and each branch below ends in its own _database.SaveChanges.
                _dispatcherService.InvokeSilent(() =>
                {
                    try
                    {
                        var xmlResponse = docResponse.Element("response");

                        // A request-level system failure is treated as temporary: the document
                        // goes to NoCriticalError and will be polled again.
                        if (xmlResponse.Element("request_system_failure") != null)
                        {
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.RequestSystemFailure;
                            var failureText = xmlResponse.Element("request_system_failure")?.Element("failure_text")?.Value;
                            DocToWaiting(doc, failureText);
                            _database.SaveChanges();
                            return;
                        }

                        // A request-level query error marks the ticket CriticalError. With code
                        // 307 (after trimming) the document is rejected, and with no code it goes
                        // back to waiting. Any other code leaves the document state as it was, so
                        // polling continues.
                        if (xmlResponse.Element("request_query_error") != null)
                        {
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.CriticalError;
                            var criticalError = xmlResponse.Element("request_query_error");
                            var errorCode = (criticalError.Element("error_code"))?.Value;
                            string allErrorText = errorCode + ": " + criticalError.Element("error_desc").Value;
                            if (!string.IsNullOrEmpty(errorCode))
                            {
                                // если ошибка "Не найден документ с указанным идентификатором"
                                if (errorCode.Trim() == "307")
                                {
                                    DocToError(doc, allErrorText);
                                }
                            }
                            else
                            {
                                DocToWaiting(doc, allErrorText);
                            }

                            _database.SaveChanges();
                            return;
                        }

                        // This is reached only after the two request-level checks; it returns true
                        // when it has already finished the document.
                        if (TryProcessResponseVersion2_40FromGISM(docResponse, doc, ticket))
                        {
                            return;
                        }

                        // From here the reply must be response/result with a session_ui attribute.
                        // A missing element or attribute throws and ends in the catch below, with
                        // the ticket marked Undefined.
                        var xml_result = docResponse.Element("response").Element("result");
                        var session_uiFromTicket = xml_result.Attribute("session_ui").Value;
                        ticket.Session_ui = session_uiFromTicket;

                        // accept_time is parsed with the current culture. If it does not parse,
                        // both AcceptTime values keep what they had.
                        if (DateTime.TryParse(xml_result.Attribute("accept_time").Value, out DateTime accept_time))
                        {
                            ticket.AcceptTime = accept_time;
                            doc.AcceptTime = accept_time;
                        }

                        // Only one outcome child is acted on, checked in this order: success,
                        // query_error, system_failure, reject, moderation. A result with none of
                        // them still gets Session_ui and the save, but no state is set here.
                        var xmlSuccess = xml_result.Element("success");
                        if (xmlSuccess != null)
                        {
                            var xmlElement = xmlSuccess.Element("object_id");
                            if (xmlElement != null)
                            {
                                // The explicit XElement cast parses the text as an integer and
                                // throws on non-numeric content; the catch below turns that into
                                // an Undefined ticket.
                                Int32 id_int = (Int32) xmlElement;
                                doc.ObjectId = id_int;
                            }

                            DocToSuccess(doc);

                            ticket.State = MarkirovkaExchangeDocumentTicket.States.Success;
                        }
                        else if (xml_result.Element("query_error") != null)
                        {
                            // Each error element becomes one QueryError. Its Value is the text of
                            // the first child that is neither error_code nor error_desc, or, if
                            // that child has children, the text of its last descendant. Example:
                            // <error><error_code>1</error_code><error_desc>d</error_desc><item><sgtin>X</sgtin></item></error>
                            // gives Value "X".
                            var xmlErrors = xml_result.Element("query_error");
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.QueryError;
                            var errors = new List<MarkirovkaExchangeDocumentTicket.QueryError>();
                            foreach (var xmlError in xmlErrors.Elements("error"))
                            {
                                var ErrorCodeNode = xmlError.Element("error_code");
                                var ErrorDescNode = xmlError.Element("error_desc");
                                var x = xmlError.Elements().FirstOrDefault(xE => xE != ErrorCodeNode && xE != ErrorDescNode);
                                var xValue = "";
                                if (x != null)
                                {
                                    if (x.HasElements)
                                    {
                                        x = x.Descendants().Last();
                                    }

                                    xValue = x?.Value;
                                }

                                var error = new MarkirovkaExchangeDocumentTicket.QueryError()
                                {
                                    ErrorCode = ErrorCodeNode.Value,
                                    ErrorDesc = ErrorDescNode.Value,
                                    Value = xValue
                                };
                                errors.Add(error);
                            }

                            ticket.Errors = errors;
                            // Query errors are final: the document is rejected, with the ticket's
                            // text as its message.
                            DocToError(doc, ticket.ToString());
                        }
                        else if (xml_result.Element("system_failure") != null)
                        {
                            // Unlike request_system_failure at the top level, a system_failure
                            // inside result rejects the document. Several failure_text values are
                            // joined with ';'.
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.SystemFailure;

                            var failureText = xml_result.Element("system_failure").Elements("failure_text").Select(x => x.Value);
                            ticket.FailureText = string.Join(";", failureText);
                            DocToError(doc, ticket.ToString());
                        }
                        else if (xml_result.Element("reject") != null)
                        {
                            // Only the first child of reject is read. Its name selects RejectType,
                            // and any name outside the four listed leaves RejectType unchanged
                            // while RejectReason still takes its text. An empty reject element
                            // makes First throw, which ends in the catch below.
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.Reject;
                            XElement rejectResult =
                                xml_result.Element("reject").Elements().First();

                            if (rejectResult.Name == "recall_reason") //Обстоятельства требующие разрешения
                            {
                                ticket.RejectType = MarkirovkaExchangeDocumentTicket.RejectTypes.Recall;
                            }
                            else if (rejectResult.Name == "denied_action") //Обстоятельства, препятствующие разрешению
                            {
                                ticket.RejectType = MarkirovkaExchangeDocumentTicket.RejectTypes.DeniedAction;
                            }
                            else if (rejectResult.Name == "user_filter_reason") //Не выполнены проверки, установленные пользователем
                            {
                                ticket.RejectType = MarkirovkaExchangeDocumentTicket.RejectTypes.UserFilterReason;
                            }
                            else if (rejectResult.Name ==
                                     "system_filter_reason") //Не выполнены проверки, установленные оператором
                            {
                                ticket.RejectType = MarkirovkaExchangeDocumentTicket.RejectTypes.SystemFilterReason;
                            }

                            ticket.RejectReason = rejectResult.Value;
                            DocToError(doc, ticket.ToString());
                        }
                        else if (xml_result.Element("moderation") != null)
                        {
                            // Moderation is not final: the document returns to NoCriticalError and
                            // keeps being polled.
                            ticket.State = MarkirovkaExchangeDocumentTicket.States.Moderation;

                            XElement moderationResult =
                                xml_result.Element("moderation").Elements().First();

                            if (moderationResult.Name == "user_filter_reason") //Не выполнены проверки, установленные пользователем
                            {
                                ticket.ModerationType = MarkirovkaExchangeDocumentTicket.ModerationTypes.UserFilterReason;
                            }
                            else if (moderationResult.Name ==
                                     "system_filter_reason") //Не выполнены проверки, установленные оператором
                            {
                                ticket.ModerationType = MarkirovkaExchangeDocumentTicket.ModerationTypes.SystemFilterReason;
                            }

                            ticket.ModerationDescription = moderationResult.Value;
                            var msg = ticket.ToString();
                            DocToWaiting(doc, msg);
                        }

                        _database.SaveChanges();
                    }
                    catch (CommunicationException comex)
                    {
                        throw new CommunicationException("GetTicket communication error", comex);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure while reading the reply is logged with the ticket file
                        // path and the raw text. The ticket becomes Undefined and one attempt is
                        // counted, so the document keeps its state and is polled again until
                        // IncrAttempts rejects it.
                        SingletonBase.Instance.Log.Write($"Ошибка в процессе парсинга тикета {responseFilePath} с содержимым {response} ", ex);

                        ticket.State = MarkirovkaExchangeDocumentTicket.States.Undefined;
                        IncrAttempts(doc);
                        _database.SaveChanges();
                    }
                });
            }
            catch (CommunicationException)
            {
                // Communication failures pass up unchanged to ProcessDocuments, which collects
                // their messages for the pass's error notification and counts no attempt.
                throw;
            }
            catch (Exception ex)
            {
                // Other failures, such as the request call throwing or the reply not parsing as
                // XML, are logged with the raw reply and cost one attempt.
                SingletonBase.Instance.Log.Write(string.Format("Ошибка в процессе получения тикета для документа {0} в ГИСМ (Ответ: {1})", doc.DocID, response), ex);

                _dispatcherService.InvokeSilent(() =>
                {
                    IncrAttempts(doc);
                    _database.SaveChanges();
                });
            }
        }

        /// <summary>
        /// Обрабатывает ответ версии 2.40
        /// </summary>
        /// <param name="responseDocument"></param>
        /// <param name="markirovkaDocument">Документ, который готовили к отправке</param>
        /// <param name="markirovkaTicket">Новый тикет по этому документу</param>
        /// <returns></returns>
        private bool TryProcessResponseVersion2_40FromGISM(XDocument responseDocument,
            MarkirovkaExchangeDocument markirovkaDocument, MarkirovkaExchangeDocumentTicket markirovkaTicket)
        {
            // Returns true only when the root is incoming_response, its version is exactly "2.40"
            // and it has a success child; the ticket and document are then marked successful and
            // saved. A 2.40 root without success still copies session_ui to the ticket before
            // returning false, and a missing session_ui attribute throws.
            var xmlResponse = responseDocument.Element("incoming_response");
            if (xmlResponse != null)
            {
                var xmlVersionAttribute = xmlResponse.Attribute("version");
                if (xmlVersionAttribute != null && xmlVersionAttribute.Value == "2.40")
                {
                    markirovkaTicket.Session_ui = xmlResponse.Attribute("session_ui").Value;

                    if (xmlResponse.Element("success") != null)
                    {
                        markirovkaTicket.State = MarkirovkaExchangeDocumentTicket.States.Success;
                        DocToSuccess(markirovkaDocument);

                        _database.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts one attempt and rejects the document once the count before this call is above
        /// MaxTrying. Example: at 101 the call stores 102 and rejects, while at 100 it stores 101
        /// and returns true. It does not save; callers do.
        /// </summary>
        private bool IncrAttempts(MarkirovkaExchangeDocument doc)
        {
            if (doc.NumberOfAttempts++ > MaxTrying)
            {
                DocToError(doc, "Превышено число попыток");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used for non-final answers: the document waits for a later receipt and the user gets a
        /// warning.
        /// </summary>
        private void DocToWaiting(MarkirovkaExchangeDocument doc, string stateMessage)
        {
            doc.State = MarkirovkaExchangeDocumentStates.NoCriticalError;
            doc.StateMessage = stateMessage;

            // The attempt is counted after the state is set, so once attempts run out DocToError
            // replaces NoCriticalError with Rejected. The warning below is raised either way.
            IncrAttempts(doc);

            var notificationText = $"Пришла квитанция по документу {doc.Title}, подробности: {doc.StateMessage}. Попытки получить следующую квитанцию по данному документу будут продолжены.";
            _notificationService.AddNotify($"Пришла квитанция по документу {doc.Title}", notificationText, NotifyLevel.Warning);
        }

        /// <summary>
        /// Final failure. Rejected documents fail both the watcher filter and the ticket loop in
        /// ProcessDocuments, so they are neither sent nor polled again. This method does not save.
        /// </summary>
        public void DocToError(MarkirovkaExchangeDocument doc, string stateMessage)
        {
            doc.State = MarkirovkaExchangeDocumentStates.Rejected;
            doc.StateMessage = stateMessage;
            var notificationText = $"Ошибка при отправке документа {doc.Title}, подробности: {doc.StateMessage}";
            _notificationService.AddNotify($"Ошибка при отправке документа {doc.Title}", notificationText, NotifyLevel.Error);
        }

        /// <summary>
        /// Clears the message so no earlier error or waiting text remains. This method does not
        /// save.
        /// </summary>
        private void DocToSuccess(MarkirovkaExchangeDocument doc)
        {
            doc.State = MarkirovkaExchangeDocumentStates.Sucess;
            doc.StateMessage = "";
            var notificationText = $"Документ {doc.Title} успешно отправлен в систему Маркировка";
            _notificationService.AddNotify($"Документ {doc.Title} успешно отправлен", notificationText, NotifyLevel.OK);
        }

        /// <summary>
        /// Sends a document's stored XML. On a success reply carrying both ids, it records them and
        /// moves the document to WaitingAnswer, so GetTicket will poll it.
        /// </summary>
        private void SendDocument(MarkirovkaExchangeDocument doc, ref string thumbprint) //выбираем и отправляем документы в Гизм
        {
            var docFilePath = GetFilePath(doc);
            if (File.Exists(docFilePath))
            {
                string response = "";
                // The raw reply is kept beside the document file: DocToGISM_42.xml gets
                // DocToGISM_42_result.xml.
                string responseFilePath = Path.Combine(Path.GetDirectoryName(docFilePath), Path.GetFileNameWithoutExtension(docFilePath) + "_result.xml");
                try
                {
                    var xmlDoc = File.ReadAllText(docFilePath);
                    response = _markingInteractionService.CommunicateMessageTX(xmlDoc, ref thumbprint);
                    var parsedResponse = DynamicXml.Parse(response);
                    parsedResponse.Save(responseFilePath);

                    // The ids are read by dynamic access on the parsed reply. If either comes back
                    // null or empty, the check below rejects the reply, and any other failure
                    // reading them lands in the general catch.
                    dynamic success = ((dynamic)parsedResponse).success;
                    string input_id = success.input_id;
                    string session_ui = success.session_ui;

                    if (string.IsNullOrEmpty(input_id) || string.IsNullOrEmpty(session_ui))
                    {
                        throw new Exception("input_id or session_ui is incorrect");
                    }

                    // The ids and state are staged through the dispatcher, with SendingDateTime in
                    // local time; the SaveChanges at the end of the method persists them.
                    _dispatcherService.InvokeSilent(() =>
                    {
                        doc.Input_id = input_id;
                        doc.Session_ui = session_ui;
                        doc.State = MarkirovkaExchangeDocumentStates.WaitingAnswer;
                        doc.SendingDateTime = DateTime.Now;
                    });
                }
                catch (CommunicationException comex)
                {
                    // Communication, CryptoPro and certificate errors leave the method so
                    // ProcessDocuments can collect their messages; the latter two also reject the
                    // document there.
                    throw comex;
                }
                catch (CriptoPROCSPWrapperException)
                {
                    throw;
                }
                catch (CertificateNotFoundedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged with whatever reply was received and costs one
                    // attempt. The document keeps its state and is tried again in a later pass.
                    SingletonBase.Instance.Log.Write(string.Format("Ошибка в процессе отправки документа {0} в ГИСМ (Ответ: {1})", doc.DocID, response), ex);

                    _dispatcherService.InvokeSilent(() =>
                    {
                        IncrAttempts(doc);
                        _database.SaveChanges();
                    });
                }
            }
            else
            {
                // Without its XML file the document cannot be sent, so it is rejected with the
                // expected path in the message.
                _dispatcherService.InvokeSilent(() =>
                {
                    DocToError(doc, string.Format("Не найден файл документа {0} по пути {1}", doc.DocID, docFilePath));
                    _database.SaveChanges();
                });
            }

            // Saves on every path that does not throw, including the success path, whose changes
            // were only staged in the dispatcher call above.
            SaveChanges();
        }

        /// <summary>
        /// Routes the save through the dispatcher, like the other database edits made during a
        /// pass.
        /// </summary>
        private void SaveChanges()
        {
            _dispatcherService.InvokeSilent(_database.SaveChanges);
        }

        /// <summary>
        /// Example: DocID 42 gives DocToGISM_42.xml in the application's GISM exchange folder.
        /// AddDocument writes here and SendDocument reads from here.
        /// </summary>
        public string GetFilePath(MarkirovkaExchangeDocument doc)
        {
            var fileName = string.Format("{0}_{1}.xml", DocPrefix, doc.DocID);
            return Path.Combine(SingletonBase.Instance.GISMExchangeFolder, fileName);
        }

        /// <summary>
        /// Ticket files share the document's prefix and DocID and add the ticket ID, so
        /// ticket.Parent must be set.
        /// </summary>
        public string GetFilePath(MarkirovkaExchangeDocumentTicket ticket)
        {
            var fileName = string.Format("{0}_{1}_Ticket{2}.xml", DocPrefix, ticket.Parent.DocID, ticket.ID);
            return Path.Combine(SingletonBase.Instance.GISMExchangeFolder, fileName);
        }

        /// <summary>
        /// Watcher callback: runs a normal pass with a status callback that does nothing.
        /// </summary>
        private void ProcessDocumentsAuto(List<MarkirovkaExchangeDocument> docs)
        {
            // The flags are checked again because either can change between the watcher's filter
            // and this callback. The "exchange now" request standing now is the one this pass takes.
            var request = _manualExchangeInActive ? _manualExchangeRequest : 0;
            // request is 0 when no manual exchange is active. FinishManualExchange never matches 0
            // once a request exists, so a pass started without one cannot end a manual exchange
            // that begins during it.
            if (ConfigBase<KIZSettings>.Instance.GISMAutoExchange || request != 0)
            {
                ProcessDocuments(docs, (string s, bool f) => { }, request);
            }
        }

        /// <summary>
        /// One exchange pass over the given documents: the incoming queue (unless
        /// SkipReceiptIncomeDocBeforeSend is set), then a send for every document with NeedSend,
        /// then receipt polls for those waiting. Per-document failures go to ProcessException, so
        /// one bad document does not stop the rest, and the collected messages are reported once at
        /// the end.
        /// </summary>
        private void ProcessDocuments(List<MarkirovkaExchangeDocument> docs, Action<string, bool> changeStatus, int manualRequest = 0)
        {
            List<string> communicateExceptionMessages = new List<string>();

            var start = DateTime.Now;

            try
            {
                if (!ConfigBase<KIZSettings>.Instance.SkipReceiptIncomeDocBeforeSend)
                {
                    changeStatus("...Обрабатываем входящую очередь сообщений...", true);
                    try
                    {
                        // A queue failure is routed without a document, so it is collected or
                        // logged and the pass goes on to sending.
                        _markingQueueService.ProcessQueueSync(false);
                    }
                    catch (Exception ex)
                    {
                        ProcessException(ex, null, communicateExceptionMessages);
                    }
                }

                OnDocumentProcessing(start, docs.ToList());

                // One thumbprint variable is shared by ref by every send and poll in this pass; a
                // null setting becomes an empty string.
                var thumbprint = ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint ?? "";

                changeStatus("...Отправляем данные...", true);

                // NeedSend is checked as the loop runs; a document whose send throws is reported
                // and the loop continues.
                foreach (var doc in docs.Where(d => d.NeedSend))
                {
                    try
                    {
                        SendDocument(doc, ref thumbprint);
                    }
                    catch (Exception ex)
                    {
                        ProcessException(ex, doc, communicateExceptionMessages);
                    }
                }

                changeStatus("...Получаем данные...", true);

                // This filter is evaluated lazily as the loop runs, so documents set to
                // WaitingAnswer by the send step are included once that change has been applied
                // through the dispatcher.
                foreach (var doc in docs.Where(d => d.State == MarkirovkaExchangeDocumentStates.WaitingAnswer
                                                    || d.State == MarkirovkaExchangeDocumentStates.NoCriticalError))
                {
                    try
                    {
                        GetTicket(doc, ref thumbprint);
                    }
                    catch (Exception ex)
                    {
                        ProcessException(ex, doc, communicateExceptionMessages);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-document handlers, such as a DocumentProcessing
                // handler throwing. They are only logged and are not added to the notification
                // text.
                SingletonBase.Instance.Log.Write("IMarkingExchangeService ProcessDocuments", ex);
            }
            finally
            {
                // Runs even when processing throws, so the manual exchange this pass took always
                // ends.
                FinishManualExchange(manualRequest);

                var finish = DateTime.Now;

                var communicateExceptionMessage =
                    string.Join(Environment.NewLine, communicateExceptionMessages);

                OnDocumentProcessed(start, finish, docs.ToList(), communicateExceptionMessage);

                // Raises the error notification only when messages were collected; an empty join
                // skips it.
                ErrorsProcessed(finish, communicateExceptionMessage);
            }
        }

        /// <summary>
        /// Processes only the incoming message queue and reports any collected errors. finish is
        /// invoked in the finally block, so it runs whether or not the queue step failed, and a
        /// null finish is allowed.
        /// </summary>
        public void GetIncomMessages(Action finish)
        {
            var comExceptionMessages = new List<string>();

            try
            {
                _markingQueueService.ProcessQueueSync(false);
            }
            catch (Exception ex)
            {
                ProcessException(ex, null, comExceptionMessages);
            }
            finally
            {
                var end = DateTime.Now;
                var commCommunicateExceptionMessage = string.Join(Environment.NewLine, comExceptionMessages);
                ErrorsProcessed(end, commCommunicateExceptionMessage);

                if (finish != null)
                {
                    finish.Invoke();
                }
            }
        }

        /// <summary>
        /// Routes an exception by type. CryptoPro and certificate errors reject the document and
        /// add their message, communication errors add their last message once, and anything else
        /// is only logged, with the document id when there is one. With doc null, as in the queue
        /// step, the first two add a message but reject nothing.
        /// </summary>
        private void ProcessException(Exception ex, MarkirovkaExchangeDocument doc, List<string> communicateExceptionMessages)
        {
            if (ex is CriptoPROCSPWrapperException)
            {
                ProcessCriptoPROCSPWrapperException(ex, doc, communicateExceptionMessages);
                return;
            }

            if (ex is CommunicationException)
            {
                ProcessCommunicationException(ex as CommunicationException,
                    communicateExceptionMessages);
                return;
            }

            if (ex is CertificateNotFoundedException)
            {
                ProcessCriptoPROCSPWrapperException(ex, doc, communicateExceptionMessages);
                return;
            }

            if (doc != null)
            {
                SingletonBase.Instance.Log.Write(string.Format("Ошибка при отправке документа {0} в ГИСМ",
                    doc.DocID), ex);
            }
            else
            {
                SingletonBase.Instance.Log.Write("Ошибка при обмене с маркировкой", ex);
            }
        }

        private void ProcessCommunicationException(CommunicationException ex, List<string> communicateExceptionMessages)
        {
            // GetLastMessage is the key, so an identical failure hit by several documents appears
            // once in the pass's notification.
            var message = ex.GetLastMessage();
            if (!communicateExceptionMessages.Contains(message))
            {
                communicateExceptionMessages.Add(message);
            }
        }

        private void ProcessCriptoPROCSPWrapperException(Exception ex, MarkirovkaExchangeDocument doc,
            List<string> communicateExceptionMessages)
        {
            // The document's state message becomes the exception message, and the same text is
            // added to the pass's list once; both happen inside the dispatcher call.
            _dispatcherService.InvokeSilent(() =>
            {
                var err = ex.Message;
                if (doc != null)
                {
                    DocToError(doc, err);
                    _database.SaveChanges();
                }

                if (!communicateExceptionMessages.Contains(err))
                {
                    communicateExceptionMessages.Add(err);
                }
            });
        }

        /// <summary>
        /// Downloads all KIZ, stocked unmarked KIZ and stocked marked KIZ under a waiting dialog,
        /// merges them into local KIZ entities, writes a CSV report and sends a summary
        /// notification. Returns true only when the callback ran through to the final save; a
        /// failed download, or a null KIZ or unmarked list, ends it early with false and nothing
        /// saved.
        /// </summary>
        public bool KIZesSynchronization()
        {
            var result = false;
            List<KIZFromGISM> gismKIZes = null;
            // Snapshot taken before the download. Entities added during this run are not in it, so
            // matching and the later SyncGISM=false step cover only entities that already existed.
            var dbKIZes = _database.KIZEntities.ToList();

            // Shared by ref across the three downloads and the SyncModel calls of this run.
            var thumbprint = ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint;

            _waitingService.Run("Синхронизация с ГИСМ", "Получение всех КИЗ, пожалуйста подождите...",
                (ws) =>
                {
                    try
                    {
                        // Each failed download raises its own error notification and returns.
                        gismKIZes = _markingWebInteractionService.LoadAllKIZes(ref thumbprint, SingletonBase.Instance.Log, ws.SetPercent);
                    }
                    catch (Exception ex)
                    {
                        _notificationService.AddNotify($"Синхронизация КИЗ с ГИСМ", $"Ошибка при получении всех КИЗ, подробнее: {ex.GetLastMessage()}",
                            NotifyLevel.Error);
                        return;
                    }

                    ws.Message = "Получение немаркированных КИЗ, пожалуйста подождите...";
                    List<Alnotor.RFID.KIZ.IO.StockedUnmarckedKIZFromGISM> gismUnmarkedKIZs = null;
                    try
                    {
                        gismUnmarkedKIZs = _markingWebInteractionService.LoadAllStockedUnmarckedKIZ(ref thumbprint, SingletonBase.Instance.Log, ws.SetPercent);
                    }
                    catch (Exception ex)
                    {
                        _notificationService.AddNotify($"Синхронизация КИЗ с ГИСМ", $"Ошибка при получении немарктрованных КИЗ, подробнее: {ex.GetLastMessage()}",
                            NotifyLevel.Error);
                        return;
                    }

                    ws.Message = "Получение маркированных КИЗ, пожалуйста подождите...";
                    List<Alnotor.RFID.KIZ.IO.StockedMarkedKizFromGism> gismMarkedKIZs = null;
                    try
                    {
                        gismMarkedKIZs = _markingWebInteractionService.LoadAllStockedMarkedKiz(ref thumbprint, SingletonBase.Instance.Log, ws.SetPercent);
                    }
                    catch (Exception ex)
                    {
                        _notificationService.AddNotify($"Синхронизация КИЗ с ГИСМ", $"Ошибка при получении маркированных КИЗ, подробнее: {ex.GetLastMessage()}",
                            NotifyLevel.Error);
                        return;
                    }

                    ws.Message = "Выполняется синхронизация, пожалуйста подождите...";

                    // The marked list may be null and is then skipped; the other two are required.
                    if (gismKIZes == null || gismUnmarkedKIZs == null)
                    {
                        return;
                    }

                    var mismatchesKIZs = new List<KIZEntity>();
                    var okCount = 0;
                    var newCount = 0;
                    var percentOfWst = 0;

                    //Создаем файл-отчет. После прохождения процесса синхронизации он сохранится в папке reports под названием KIZSync_<day.month.year hour.minute.second>
                    using (StringWriter syncLog = new StringWriter())
                    {
                        List<KIZEntity> newMatch = new List<KIZEntity>(); //здесь формируется список KIZ, для которых нашлись дубликаты в ГИСМ. Необходимо для последующего добавления тех записей в базу, которых не оказалось на этом этапе.
                        foreach (var gismKIZ in gismKIZes)
                        {
                            // Progress uses the index before incrementing: with 200 KIZ, the 51st
                            // item shows 50 / 200 * 100 = 25%.
                            ws.SetPercent((double)percentOfWst++ / gismKIZes.Count * 100);
                            // An entry without SignNum cannot be matched, so it gets a report line
                            // but is neither added nor counted.
                            if (string.IsNullOrEmpty(gismKIZ.SignNum))
                            {
                                syncLog.WriteLine("Не получен SignNum для KIZ");
                                continue;
                            }

                            var strResult = "";
                            // Matching against the snapshot is by SignNum, ignoring case.
                            var dbKiz = dbKIZes.FirstOrDefault(x => x.SignNum.EqualsIgnoreCase(gismKIZ.SignNum));
                            if (dbKiz != null)
                            {
                                // A TID missing in GISM gives an error line. A different non-empty
                                // local TID flags a probable mismarking and keeps the local TID.
                                // Otherwise the GISM TID is copied and counted as OK. In every
                                // matched case the fields below are still updated.
                                if (!string.IsNullOrEmpty(gismKIZ.TID))
                                {
                                    if (!string.IsNullOrEmpty(dbKiz.SignTID) && !dbKiz.SignTID.EqualsIgnoreCase(gismKIZ.TID))
                                    {
                                        strResult = $"Вероятно, неверно маркирован. TID в ГИСМ = {gismKIZ.TID}; TID ШМ = {dbKiz.SignTID}";
                                        mismatchesKIZs.Add(dbKiz);
                                    }
                                    else
                                    {
                                        dbKiz.SignTID = gismKIZ.TID;
                                        strResult = "OK";
                                        okCount++;
                                    }
                                }
                                else
                                {
                                    strResult = "Ошибка. Из ГИСМ не получен TID";
                                }
                            }
                            else
                            {
                                // Unknown SignNum: a new entity is built from the GISM data and
                                // counted as added.
                                dbKiz = new KIZEntity();
                                dbKiz.SignNum = gismKIZ.SignNum;
                                dbKiz.SignTID = gismKIZ.TID;
                                try
                                {
                                    // All three enums are parsed from the same
                                    // CategoryDescription. A parse failure is swallowed, skips the
                                    // parses after it and leaves those fields at their defaults.
                                    dbKiz.SignType = (SignTypeEnum)gismKIZ.CategoryDescription.Parse<SignTypeEnum>(); //категории
                                    dbKiz.OriginId = (SignOriginEnum)gismKIZ.CategoryDescription.Parse<SignOriginEnum>(); //категории
                                    dbKiz.SignSizeType = (SignSizeEnum)gismKIZ.CategoryDescription.Parse<SignSizeEnum>(); //категории
                                }
                                catch { }
                                _database.KIZEntities.Add(dbKiz);
                                strResult = "Добавлен";
                                newCount++;
                            }

                            dbKiz.IsMarkedInGISM = gismKIZ.ismarked;
                            dbKiz.GTINFromGISM = gismKIZ.GTIN;
                            dbKiz.Sgtin96_Uri = gismKIZ.SgtinUri;

                            //Вычисляем из SgtinUri TagId по формуле.
                            if (!string.IsNullOrEmpty(gismKIZ.SgtinUri))
                            {
                                // TagIdFromGism is set only when decoding yields an SGTIN;
                                // otherwise an existing entity keeps its old value.
                                var decodingResult = BankDecodingHelper.Instance.DecodeEPCTagIdGs1ISO(gismKIZ.SgtinUri, true);
                                if (decodingResult?.ResultSgtin != null) dbKiz.TagIdFromGism = decodingResult.ResultSgtin.BinaryString.HexToBinaryString();
                            }

                            dbKiz.SyncGISM = true;

                            //получение для существующих продуктов синхронизации признака персонализировано ли уровнем ниже.

                            var foundUnmark = gismUnmarkedKIZs.FirstOrDefault(x => x.kiz.EqualsIgnoreCase(dbKiz.SignNum));
                            // The unmarked list supplies IsUnify, and it fills GTINFromGISM only
                            // when the KIZ list gave none.
                            if (foundUnmark != null)
                            {
                                dbKiz.IsUnify = foundUnmark.PeronalizeOnEmitent;
                                if (dbKiz.GTINFromGISM.IsNullOrEmpty()) dbKiz.GTINFromGISM = foundUnmark.GTIN;
                            }

                            // Report line format: SignNum;TID;result.
                            var t = string.Format(@"{0};{1};{2}", gismKIZ.SignNum, gismKIZ.TID, strResult);
                            syncLog.WriteLine(t);
                            newMatch.Add(dbKiz);
                        }

                        // Local KIZ from the snapshot that GISM did not return are marked
                        // SyncGISM=false.
                        var results = dbKIZes.Except(newMatch).ToList();
                        foreach (var u in results)
                        {
                            u.SyncGISM = false;
                        }

                        //Синхронизацию статуса промаркирован линз
                        ws.Message = "Синхронизация промаркирванных КИЗ...";
                        if (gismMarkedKIZs != null)
                        {
                            //Number of synchonization
                            int numb = 0;
                            // Collects the stock additions made by SyncModel; the session is
                            // stored only when at least one item was added.
                            GismStokedMarkedKizSyncSession databaseSyncSession = new GismStokedMarkedKizSyncSession();
                            foreach (var markedKizFromGism in gismMarkedKIZs)
                            {
                                numb++;
                                // MaxTrying is 100, so this gives an integer percentage: item 5 of
                                // 20 gives 5 * 100 / 20 = 25.
                                var percent = numb * MaxTrying / gismMarkedKIZs.Count;
                                ws.SetPercent(percent);
                                SyncModel(ref thumbprint, syncLog, markedKizFromGism, databaseSyncSession);//Выполняем синхронизацию
                            }

                            //Сохраняем данные о синхронизации
                            if (databaseSyncSession.SyncItemCollection.Count > 0)
                            {
                                _database.GismStokedMarkedKizSyncSessions.Add(databaseSyncSession);
                            }
                        }

                        //Процесс сохранения отчета
                        var filePath = Path.Combine(SingletonBase.Instance.PathToReports, "KIZSync_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".csv");

                        // The report goes to PathToReports in UTF-8, named from the local time in
                        // dd.MM.yyyy HH.mm.ss format.
                        File.WriteAllText(filePath, syncLog.ToString(), Encoding.UTF8);

                        // With no mismatches the summary is an OK notification passed a one-minute
                        // TimeSpan. Otherwise an error notification passed seven days lists the
                        // suspect SignNums.
                        if (mismatchesKIZs.Count == 0)
                        {
                            var notificationText = $"Синхронизация с ГИСМ завершена. Обработано {gismKIZes.Count} КИЗ, из них сверено {okCount} КИЗ, создано {newCount} КИЗ. Отчёт сохранён по пути {filePath}";
                            _notificationService.AddNotify($"Синхронизация с ГИСМ", notificationText,
                                NotifyLevel.OK, TimeSpan.FromMinutes(1));
                        }
                        else
                        {
                            var kizesString = string.Join("; ", mismatchesKIZs.Select(x => x.SignNum));
                            var notificationText = $"Синхронизация с ГИСМ завершена. Обработано {gismKIZes.Count} КИЗ, из них сверено {okCount} КИЗ, создано {newCount} КИЗ. Следующие КИЗ, вероятно, были промаркированы неверно: {kizesString}. Отчёт сохранён по пути {filePath}";

                            _notificationService.AddNotify($"Синхронизация с ГИСМ", notificationText,
                                NotifyLevel.Error, TimeSpan.FromDays(7));
                        }
                    }

                    // A single save covers every change of the run, including new KIZ, new models
                    // and templates, remains and the sync session.
                    _database.SaveChanges();
                    result = true;
                },
                true);
            return result;
        }

        /// <summary>
        /// For a valid marked KIZ from GISM, finds local entities whose SignNum equals it by ==,
        /// not by the case-insensitive match used above. For each one without an Owner, it looks up
        /// the product by GTIN, finds or creates its model, adds one unit to remains and records
        /// the pair in the session.
        /// </summary>
        private void SyncModel(ref string thumbprint, StringWriter syncLog, StockedMarkedKizFromGism markedKizGism, GismStokedMarkedKizSyncSession session)
        {
            if (IsValidMarkedKizGism(markedKizGism))
            {
                var kizList = _database.KIZEntities.Where(k => (k.SignNum == markedKizGism.Kiz));

                if (kizList.Count() > 0)
                {
                    foreach (var k in kizList)
                    {
                        if (k.Owner == null)
                        {
                            // Fetched once for each ownerless entity, so several such entities for
                            // one KIZ make several requests.
                            var productionInfoFromGison = _markingWebInteractionService.GetProductionInfo(ref thumbprint, markedKizGism.Gtin, SingletonBase.Instance.Log);
                            var dm = FindOrAddProductAtGism(productionInfoFromGison, syncLog);

                            // A null product lookup skips the entity, and nothing is added to
                            // remains.
                            if (dm != null)
                            {
                                _database.DatabaseManagerFactory.RemainsManager.AddToRemains(dm, 1, null, k);
                                session.SyncItemCollection.Add(new GismStokedMarkedKizSyncItem { Kiz = k, DressModel = dm });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Данный метод служит для добавления отдного продукта из Гизм, если его попросили отсканировать КИЗ, а его нет.
        /// </summary>
        /// <param name="gtin">Штрихкод модели</param>
        /// <returns>Обновленная или новая модель или NULL, если метод не смог обновить/добавить модель</returns>
        public DressModel FindOrCreateDressModelByGtin(string gtin)
        {
            // The thumbprint is a local copy, so changes made by the web call are not kept beyond
            // this method.
            var thumbprint = Alnotor.Core.ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint;
            var productionInfoFromGison = _markingWebInteractionService.GetProductionInfo(
                ref thumbprint, gtin, SingletonBase.Instance.Log);

            // No report writer is passed, so nothing is logged. A newly created model and its
            // Remain are added but not saved here; only a new template is saved, inside
            // FindOrAddProductAtGism.
            var products = FindOrAddProductAtGism(productionInfoFromGison, null);

            return products;
        }

        /// Searching product at Crpt. Adds product to db, if product does not exist yet. 
        /// <returns>Product (DressModel) from CRPT</returns>
        private DressModel FindOrAddProductAtGism(ProductionInfoFromGISM productGism, StringWriter syncLog)
        {
            // Returns the model whose GTIN equals Gtin_13, or builds one from the product data on
            // the external-system template and adds it and a new Remain without saving them.
            if (productGism == null)
                return null;
            
            var gismProduct = _database.DressModels.FirstOrDefault(dm => dm.GTIN == productGism.Gtin_13);
            if (gismProduct == null)
            {
                // The template is looked up by name, so one stored template is reused; it is
                // created and saved only when none exists yet.
                var anotherSystemModelTemplate = _database.DressModelTemplates.FirstOrDefault(dmt => dmt.ModelName == _anotherSystemModelName);
                if (anotherSystemModelTemplate == null)
                {
                    anotherSystemModelTemplate = AnotherSystemDressModelTemplate;
                    _database.DressModelTemplates.Add(anotherSystemModelTemplate);
                    _database.SaveChanges();
                }

                gismProduct = new DressModel();
                gismProduct.FromGism = true;
                gismProduct.ModelName = productGism.EX_PRODUCT_MODEL;
                // A null description becomes an empty string before trimming.
                gismProduct.FullName = (productGism.Description ?? "").Trim().TrimSpaces();
                gismProduct.LabelName = new FixedItem() { Name = productGism.Name };
                gismProduct.DressModelTemplate = anotherSystemModelTemplate;
                gismProduct.Painted = productGism.EX_PAINTED;
                gismProduct.Manufacturer = new FixedItem() { Name = productGism.EX_MANUFACTURER_NAME };
                gismProduct.BrandName = new FixedItem() { Name = productGism.Brand };
                gismProduct.MainFur = new FixedItem() { Name = productGism.EX_FUR };
                gismProduct.Color = new FixedItem() { Name = productGism.EX_PRODUCT_COLOR };
                gismProduct.Country = new FixedItemGS1() { Name = productGism.country_name };
                // Fields with no GISM source get fixed values: unisex, and new empty sleeve and
                // collar types.
                gismProduct.Sex = Sex.UnisexUt;
                gismProduct.Size = new FixedItem() { Name = productGism.EX_PRODUCT_SIZE };
                gismProduct.Declaration = new FixedItem() { Name = productGism.EX_QUALITY_DOCUMENT_NUMBER };
                gismProduct.Color = new FixedItem() { Name = productGism.EX_PRODUCT_COLOR };

                gismProduct.SleeveType = new FixedItemGS1();
                gismProduct.CollarType = new FixedItemGS1();
                gismProduct.GTIN = productGism.Gtin_13;

                _database.DressModels.Add(gismProduct);
                _database.Remains.Add(new Remain(gismProduct, null));

                if (syncLog != null)
                {
                    var t = string.Format(@"Добавление модели. GTIN - {0}; Имя - {1}; Бренд - {2}", productGism.Gtin_13,
                        productGism.Description, productGism.Brand);
                    syncLog.WriteLine(t);
                }

            }

            return gismProduct;
        }

        private const string _anotherSystemModelName = "Шаблон модели из внешней системы";
        private DressModelTemplate _anotherSystemDressModelTemplate = null;
        /// <summary>
        /// Built once and cached for this service, with the hidden flag set. Its MainFur is the
        /// first fur type, and First throws if the database has none.
        /// </summary>
        private DressModelTemplate AnotherSystemDressModelTemplate
        {
            get
            {
                if (_anotherSystemDressModelTemplate == null)
                {
                    _anotherSystemDressModelTemplate = new DressModelTemplate();
                    _anotherSystemDressModelTemplate.ModelName = _anotherSystemModelName;
                    _anotherSystemDressModelTemplate.IsHide = true;
                    _anotherSystemDressModelTemplate.MainFur = _database.FurTypes.First();
                }

                return _anotherSystemDressModelTemplate;
            }
        }

        /// <summary>
        /// Метод проверяет, что объект продктов из гизм содержит все необходимые значения.
        /// </summary>
        /// <param name="markedKizGism">Проверяемый объект</param>
        /// <returns>Если полей достаточно true, иначе false</returns>
        private bool IsValidMarkedKizGism(StockedMarkedKizFromGism markedKizGism)
        {
            // Null entries and entries with an empty Gtin or Kiz are skipped by SyncModel.
            if (markedKizGism == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(markedKizGism.Gtin))
            {
                return false;
            }

            if (string.IsNullOrEmpty(markedKizGism.Kiz))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the document and wakes the watcher. The watcher's filter still requires auto
        /// exchange or an active manual exchange, so with both off the document is stored but not
        /// sent.
        /// </summary>
        public MarkirovkaExchangeDocument CreateAndSendDocument(string xmlQuery,
            ICanExchangeWithGism parent, bool needSend)
        {
            var doc = AddDocument(xmlQuery, parent, needSend);
            _watcher.BeginStart();
            return doc;
        }

        /// <summary>
        /// Stores the document and processes only it on a thread-pool thread, outside the watcher,
        /// reporting progress through changeStatus. okResultAction runs whenever ProcessDocuments
        /// returns, even if the document ended Rejected, because per-document errors are handled
        /// inside it; errorResultAction gets only exceptions that escape the pass.
        /// </summary>
        public void CreateAndSendDocument(string xmlQuery, ICanExchangeWithGism parent, bool needSend,
            Action<string, bool> changeStatus,
            Action okResultAction, Action<string> errorResultAction)
        {
            var doc = AddDocument(xmlQuery, parent, needSend);
            ThreadPool.QueueUserWorkItem((x) =>
            {
                try
                {
                    // manualRequest defaults to 0 here, so this pass never ends a manual exchange.
                    ProcessDocuments(new List<MarkirovkaExchangeDocument>() { doc }, changeStatus);
                    _dispatcherService.InvokeSilent(() =>
                    {
                        okResultAction();
                    });
                }
                catch (Exception ex)
                {
                    SingletonBase.Instance.Log.Write(ex);
                    _dispatcherService.InvokeSilent(() =>
                    {
                        errorResultAction(ex.Message);
                    });
                }
            });
        }

        private MarkirovkaExchangeDocument AddDocument(string xmlQuery, ICanExchangeWithGism parent, bool needSendImmediately)
        {
            // GetFilePath below names the file from doc.DocID before the record is first saved.
            // The XML file is written before the record is added.
            var doc = new MarkirovkaExchangeDocument(parent, needSendImmediately);
            File.WriteAllText(GetFilePath(doc), xmlQuery, Encoding.UTF8);
            _database.MarkirovkaExchangeDocuments.Add(doc);
            _database.SaveChanges();
            return doc;
        }

        public void ManualExchange(Action finish)
        {
            // Example: a pass takes request 3; a second click during that pass makes 4. The pass
            // then ends without finishing, and the next pass takes 4 and invokes finish.
            _manualExchangeRequest++;
            _manualExchangeInActive = true;
            _manualExchangeFinished = finish;
            _watcher.BeginStart();
        }

        /// <summary>
        /// Only the pass that took the latest request ends it: a request made while a pass runs
        /// stays for the next pass, which takes the documents sent with it.
        /// </summary>
        private void FinishManualExchange(int request)
        {
            // Clearing the callback after invoking it ensures it runs only once.
            if (_manualExchangeInActive && request == _manualExchangeRequest)
            {
                _manualExchangeInActive = false;
                _manualExchangeFinished?.Invoke();
                _manualExchangeFinished = null;
            }
        }

        private void OnDocumentProcessing(DateTime start, List<MarkirovkaExchangeDocument> docs)
        {
            if (DocumentProcessing != null)
            {
                // No finish time or error text exists yet at this point, so both are null.
                var args = new DocumentExchangeProcessedEventArgs(start, null, docs, null);
                DocumentProcessing(this, args);
            }
        }

        private void OnDocumentProcessed(DateTime start, DateTime finish, List<MarkirovkaExchangeDocument> docs,
            string communicateExceptionMessage)
        {
            if (DocumentProcessed != null)
            {
                var args = new DocumentExchangeProcessedEventArgs(start, finish, docs,
                    communicateExceptionMessage);
                DocumentProcessed(this, args);
            }
        }

        private void ErrorsProcessed(DateTime finish, string communicateExceptionMessage)
        {
            // Empty text means the pass collected no errors, and nothing happens.
            if (communicateExceptionMessage.IsNotNullOrEmpty())
            {
                var hint = $"{finish:G}: Обмен был выполнен с ошибками [{communicateExceptionMessage}]";

                _notificationService.AddNotify(KizText.ExchangeWithMarkingSystem, hint, NotifyLevel.Error);
                // After the notification, passes a question about turning off automatic exchange
                // to GismAutoExchangeHelper.TryOffAutoExchange.
                GismAutoExchangeHelper.TryOffAutoExchange($"При обмене с системой Маркировка произошла ошибка. Отключить автоматической обмен с системой Маркировка?");
            }
        }
    }
}
