/*
 * Tests that documents go to the marking system and back, run against a GismStand that holds a
 * kernel, its database and an exchange over a test server. Most tests build a document on the UI
 * thread through gism.Ui, send it through the document exchange service or gism.Exchange, then
 * block in gism.WaitAnswer until the exchange document reaches a final state and inspect its
 * state, tickets and files. Incoming-message tests post queue items or send as a counterparty
 * before calling GetIncomMessages. Ticket handling is tested with the marking service rebound to a
 * fixed answer. GismDocumentKindsTests shares one stand across all its rows and checks the XML
 * form of every document kind.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 72-75: documents to the marking system and back, against the GISM stand-in.
    /// </summary>
    public class GismExchangeTests
    {
        /// <summary>
        /// A marking session with one KIZ on a model with a GTIN, as the marking window saves it.
        /// </summary>
        internal static MarkingSession Session(IDatabase database, string signNum)
        {
            // The model carries a GTIN, and the session's one marking item ties it to a new KIZ.
            var model = new DressModel { ModelName = "Шуба", FullName = "Шуба норковая", GTIN = "4600000000015" };
            database.DressModels.Add(model);
            var session = new MarkingSession(MarkingItemProductType.Standard);
            // The TID is built from the sign number from index 15 on, so signNum must be at least
            // 15 characters; for "RU-430301-AAA0000001" that part is "00001", giving
            // "E280117000001".
            session.MarkingItems.Add(new MarkingItem(new KIZEntity { SignNum = signNum, SignTID = "E2801170" + signNum.Substring(15) }, model));
            database.MarkingSessions.Add(session);
            // Saved here so the session and its KIZ are stored before any test sends them.
            database.SaveChanges();
            return session;
        }

        /// <summary>
        /// Sends two sessions, one right after the other, and checks that both are answered and
        /// that the first one's document and ticket files are written.
        /// </summary>
        [Fact]
        public void Job72_SentDocumentGetsItsTicket()
        {
            using (var gism = new GismStand())
            {
                var service = gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>();
                // gism.Ui runs the lambda on the UI thread and hands back its result, so sessions
                // are created where the application would create them.
                var session = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000001"));
                var second = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000002"));

                // Both sends happen inside one UI call, so while the first document is being
                // handled the UI thread stays busy with the pause before the second send.
                gism.Ui(() =>
                {
                    service.SendDocument(session);
                    // The pass that took the first document waits for the UI meanwhile.
                    System.Threading.Thread.Sleep(2000);
                    service.SendDocument(second);
                });

                // The second document is awaited first; the test only needs both to succeed,
                // whatever order their answers come in.
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, gism.WaitAnswer(second).State);
                var sent = gism.WaitAnswer(session);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, sent.State);
                // A successful send leaves the object id the system gave the document, which must
                // be positive.
                Assert.True(sent.ObjectId > 0);
                Assert.Equal(MarkirovkaExchangeDocumentTicket.States.Success, sent.Tickets.Single().State);
                // The exchange keeps the exported XML at a path derived from the exchange
                // document; its mark_signs element holds exactly one sign_num, the session's KIZ.
                var xml = XDocument.Load(gism.Exchange.GetFilePath(sent));
                Assert.Equal("RU-430301-AAA0000001", (string)xml.Root.Element("mark_signs").Descendants("sign_num").Single());
                // The received ticket is stored as a file of its own next to the document.
                Assert.True(File.Exists(gism.Exchange.GetFilePath(sent.Tickets.Single())));
            }
        }

        /// <summary>
        /// The documents window (a WPF dialog; done as its view model does it): every document with
        /// its last sending's state; "Отправить" sends a row, "Сохранить XML" makes its file.
        /// </summary>
        [Fact]
        public void Job73_DocumentsWindowListsSendsAndSavesDocuments()
        {
            // The session is sent and answered first, so its KIZ is marked before the sale that
            // uses it is created.
            using (var gism = new GismStand())
            {
                var service = gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>();
                var session = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000005"));
                gism.Ui(() => service.SendDocument(session));
                gism.WaitAnswer(session);
                // The sale reuses the session's KIZ at a price of 50000 and is stored from the UI
                // thread but never sent here.
                var sale = new SaleDocument { DocNumber = "7" };
                sale.Positions.Add(new SalePosition { SaleDocument = sale, Kiz = session.MarkingItems.Single().KIZEntity, SaleDate = System.DateTime.Now, Price = 50000 });
                gism.Ui(() => { gism.Database.SaleDocuments.Add(sale); gism.Database.SaveChanges(); });

                // SynchronizingCollection wraps every document the database offers for exchange in
                // a DocExchangeDataModel; each row's send action casts its document back to
                // ICanExchangeWithGism and passes it to the same service.
                var rows = new System.Waf.Applications.SynchronizingCollection<DocExchangeDataModel, IDocument>(gism.Database.DocWhichCanExchangeWithGism,
                    d => new DocExchangeDataModel(d, null, m => service.SendDocument((ICanExchangeWithGism)m.Document)));
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, rows.Single(x => x.Document == session).ExchangeDocument.State);
                var saleRow = rows.Single(x => x.Document == sale);
                // The sale has never been sent, so its row has no exchange document yet, while
                // both its commands are allowed.
                Assert.Null(saleRow.ExchangeDocument);
                Assert.True(saleRow.CanSend && saleRow.CanSaveXml);

                // The row's own SendCommand is run on the UI thread, taking the path the window's
                // button takes.
                gism.Ui(() => saleRow.SendCommand.Execute(saleRow));

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, gism.WaitAnswer(sale).State);
                // After the answer, the row shows the same exchange document instance the sale
                // records as its last one.
                Assert.Same(sale.LastExchangeDocument, saleRow.ExchangeDocument);
                // CreateXmlFile writes the sale's XML without sending it; its retail_sale element
                // names the one KIZ sold.
                var file = service.CreateXmlFile(sale);
                Assert.Equal("RU-430301-AAA0000005", (string)XDocument.Load(file).Root.Element("retail_sale").Descendants("sign_num").Single());
            }
        }

        /// <summary>
        /// "Получить входящие сообщения": the KIZ the system emitted (12) become KIZ of the
        /// database, a counterparty's shipment (30) an incoming shipment from a new counterparty.
        /// </summary>
        [Fact]
        public void Job74_IncomingMessagesBecomeKizAndIncomingShipments()
        {
            using (var gism = new GismStand())
            {
                // A queue item with action 12 is posted straight to the server for our GLN: emit
                // order 77 with one sign and its TID.
                gism.Post($"queue?gln={GismStand.Gln}&action_id=12", new XElement("item_body", new XElement("emit_signs",
                    new XElement("emit_order_id", 77), new XElement("emit_date", "2024-01-10"), new XElement("send_date", "2024-01-11"),
                    new XElement("emits", new XElement("by_sign_type", new XElement("tnved_code", 4303), new XElement("sign_type", 1),
                        new XElement("origin_id", 2), new XElement("sign_initial_type", 1), new XElement("sign_size_type", 2),
                        new XElement("signs", new XElement("sign", new XElement("sign_num", "RU-430301-ABC0000001"), new XElement("sign_tid", "E2801170AAAA"))))))));
                // gism.Counterparty gives a client that talks to the server as the other GLN.
                var counterparty = gism.Counterparty();
                var kiz = new KIZEntity { SignNum = "RU-430301-XYZ0000001", SignTID = "E2801170BBBB" };
                var folder = Path.Combine(TestApp.DataFolder, "counterparty");
                var thumbprint = "";
                var marking = new MarkingSession();
                marking.MarkingItems.Add(new MarkingItem(kiz, new DressModel { GTIN = "4600000000046" }));
                // The counterparty first sends a marking of its own KIZ, so the server knows that
                // sign before the shipment names it.
                counterparty.CommunicateMessageTX(File.ReadAllText(new ExportService().Export(GismStand.OtherGln, folder, folder, marking)), ref thumbprint);
                // The shipment goes to our GLN with one position priced 90000.
                var move = new MoveDocument { MoveDocNum = "15", Receiver = new Organization { GLN = GismStand.Gln }, Positions = { new MovePosition { Kiz = kiz, Price = 90000 } } };
                counterparty.CommunicateMessageTX(File.ReadAllText(new ExportService().ExportMoves(GismStand.OtherGln, folder, folder, move)), ref thumbprint);

                // Fetching incoming messages with a null argument processes both queue items on
                // the UI thread.
                gism.Ui(() => gism.Exchange.GetIncomMessages(null));

                var emitted = gism.Database.KIZEntities.Single(x => x.SignNum == "RU-430301-ABC0000001");
                // The emit order id is stored as text on the KIZ created from the action 12 item.
                Assert.Equal("77", emitted.EmitOrderId);
                Assert.Equal("E2801170AAAA", emitted.SignTID);
                var incoming = gism.Database.IncomingMoveDocuments.Single();
                Assert.Equal("15", incoming.MoveDocNum);
                // The sender is created from the system's data about the counterparty, including
                // its INN.
                Assert.Equal("ООО Северный мех", incoming.Sender.FullName);
                Assert.Equal("7701000001", incoming.Sender.INN);
                var position = incoming.Positions.Single();
                Assert.Equal("RU-430301-XYZ0000001", position.Kiz.SignNum);
                Assert.Equal(90000m, position.Price);
                // Every fetched queue item is marked processed locally.
                Assert.True(gism.Database.QueueDocItems.All(x => x.LocalProcessed));

                // The same shipment delivered again is marked done and not taken twice.
                gism.Post($"queue?gln={GismStand.Gln}&action_id=30", new XElement("item_body", new XElement("order_id", incoming.OrderId),
                    new XElement("move_order", new XElement("sender_gln", GismStand.OtherGln))));
                // The second fetch receives an action 30 item repeating the order id already
                // taken.
                gism.Ui(() => gism.Exchange.GetIncomMessages(null));

                Assert.Single(gism.Database.IncomingMoveDocuments);
                // Three items are processed, but the repeated shipment adds no second incoming
                // document.
                Assert.Equal(3, gism.Database.QueueDocItems.Count(x => x.LocalProcessed));
            }
        }

        /// <summary>
        /// A shipment the receiver refuses in the system (queue document 31) comes back to stock.
        /// </summary>
        [Fact]
        public void Job74_ShipmentRefusedByTheReceiverReturnsToStock()
        {
            using (var gism = new GismStand())
            {
                var service = gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>();
                var session = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000006"));
                gism.Ui(() => service.SendDocument(session));
                gism.WaitAnswer(session);
                var item = session.MarkingItems.Single();
                var counterparty = gism.Counterparty();
                var move = new MoveDocument { MoveDocNum = "16" };
                gism.Ui(() =>
                {
                    // The marked KIZ is put into warehouse stock (null store) before the move is
                    // saved and sent.
                    gism.Kernel.Managers.RemainsManager.AddToRemains(item.DressModel, 1, null, item.KIZEntity);
                    move.Receiver = new Organization { GLN = GismStand.OtherGln, FullName = "ООО Северный мех" };
                    move.Positions.Add(new MovePosition { MoveDocument = move, Kiz = item.KIZEntity, Price = 90000 });
                    // The move is saved with an empty array as the second argument, then sent in
                    // the same UI call.
                    gism.Kernel.Managers.MovesManager.SaveDocument(move, new MovePosition[0]);
                    service.SendDocument(move);
                });
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, gism.WaitAnswer(move).State);
                // Once the move is accepted the KIZ's owner counts none of it as marked in stock.
                Assert.Equal(0, item.KIZEntity.Owner.MarkedCount);
                var thumbprint = "";
                // The counterparty cancels the order under the object id the system gave the
                // move's last exchange document.
                counterparty.CommunicateMessageTX(new XElement("query", new XElement("move_order_cancel", new XElement("sender_gln", GismStand.OtherGln),
                    new XElement("order_id", move.LastExchangeDocument.ObjectId))).ToString(), ref thumbprint);

                // Fetching incoming messages takes the cancellation, flags the move and brings the
                // KIZ back to the owner's marked count.
                gism.Ui(() => gism.Exchange.GetIncomMessages(null));

                Assert.True(move.CanceledByReceiverAtGism);
                Assert.Equal(1, item.KIZEntity.Owner.MarkedCount);
            }
        }

        /// <summary>
        /// With automatic exchange on, a document queued for sending is sent and its ticket
        /// received by the background pass, with no "exchange now".
        /// </summary>
        [Fact]
        public void Job75_AutoExchangeSendsQueuedDocuments()
        {
            using (var gism = new GismStand())
            {
                // Automatic exchange is on, so nothing in the test calls a manual exchange.
                gism.Kernel.Settings.GISMAutoExchange = true;
                var session = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000007"));
                // The session is exported to the application's export folder with its templates,
                // and the file's text is what gets sent.
                var file = new ExportService().Export(GismStand.Gln, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, session);

                // The exchange document is created and sent from the UI thread; its answer arrives
                // through the background pass only.
                gism.Ui(() => gism.Exchange.CreateAndSendDocument(File.ReadAllText(file), session, true));

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, gism.WaitAnswer(session).State);
            }
        }

        /// <summary>
        /// Without a certificate the automatic exchange rejects the document and reports the error
        /// (the question whether to switch automatic exchange off follows, in a message box).
        /// </summary>
        [Fact]
        public void Job75_AutoExchangeWithoutCertificateReportsTheError()
        {
            using (var gism = new GismStand())
            {
                gism.Kernel.Settings.GISMAutoExchange = true;
                // The certificate file points to a path under the data folder that the test never
                // creates.
                gism.Kernel.Settings.MarkingCertificateFile = Path.Combine(TestApp.DataFolder, "нет.pfx");
                var session = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000008"));

                // The document body is a bare query, since the send is expected to stop at the
                // certificate.
                gism.Ui(() => gism.Exchange.CreateAndSendDocument("<query/>", session, true));

                // The rejection's message must name the certificate.
                var refused = gism.WaitAnswer(session);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Rejected, refused.State);
                Assert.Contains("сертификат", refused.StateMessage);
                var notifications = gism.Kernel.Get<INotificationService>().Notifies.OfType<Notify>();
                // The notification comes later than the rejection, so GismStand.Until keeps
                // polling the notifications until one carries the error text.
                GismStand.Until(() => notifications.Any(x => x.Message.Contains("Обмен был выполнен с ошибками")));
            }
        }

        /// <summary>
        /// Sends the same sign number twice in two sessions; the second is refused with error code
        /// 203 and the sign number as the error's value.
        /// </summary>
        [Fact]
        public void Job72_KizMarkedTwiceIsRefusedWithItsNumber()
        {
            using (var gism = new GismStand())
            {
                var service = gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>();
                var first = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000002"));
                gism.Ui(() => service.SendDocument(first));
                // The first send must succeed before the duplicate is made, so the server already
                // knows the sign.
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, gism.WaitAnswer(first).State);

                var again = gism.Ui(() => Session(gism.Database, "RU-430301-AAA0000002"));
                gism.Ui(() => service.SendDocument(again));

                var refused = gism.WaitAnswer(again);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Rejected, refused.State);
                var error = refused.Tickets.Single().Errors.Single();
                Assert.Equal("203", error.ErrorCode);
                Assert.Equal("RU-430301-AAA0000002", error.Value);
                // The state message repeats the refused sign number so the user can see which KIZ
                // failed.
                Assert.Contains("RU-430301-AAA0000002", refused.StateMessage);
            }
        }

        /// <summary>
        /// The ticket decides the state: a rejection, errors or a system failure end the document;
        /// moderation or a failed request keep it waiting, up to the attempt limit; an unreadable
        /// ticket counts one attempt.
        /// </summary>
        private const string Result = "<result session_ui='s' accept_time='2024-01-10'>";

        /// <summary>
        /// Each row gives the ticket body, the attempts already made, the expected document state,
        /// the ticket's state and the state message.
        /// </summary>
        [Theory]
        [InlineData(Result + "<reject><denied_action>Нет разрешения</denied_action></reject></result>", 0,
            MarkirovkaExchangeDocumentStates.Rejected, MarkirovkaExchangeDocumentTicket.States.Reject, "Отказ (DeniedAction): Нет разрешения")]
        [InlineData(Result + "<system_failure><failure_text>Сбой</failure_text></system_failure></result>", 0,
            MarkirovkaExchangeDocumentStates.Rejected, MarkirovkaExchangeDocumentTicket.States.SystemFailure, "Сбой системы: Сбой")]
        [InlineData("<request_query_error><error_code>307</error_code><error_desc>Не найден документ</error_desc></request_query_error>", 0,
            MarkirovkaExchangeDocumentStates.Rejected, MarkirovkaExchangeDocumentTicket.States.CriticalError, "307: Не найден документ")]
        [InlineData(Result + "<moderation><user_filter_reason>Проверка</user_filter_reason></moderation></result>", 0,
            MarkirovkaExchangeDocumentStates.NoCriticalError, MarkirovkaExchangeDocumentTicket.States.Moderation, "На модерации (UserFilterReason): Проверка")]
        [InlineData("<request_system_failure><failure_text>Перегрузка</failure_text></request_system_failure>", 0,
            MarkirovkaExchangeDocumentStates.NoCriticalError, MarkirovkaExchangeDocumentTicket.States.RequestSystemFailure, "Перегрузка")]
        [InlineData(Result + "<moderation><user_filter_reason>Проверка</user_filter_reason></moderation></result>", 101,
            MarkirovkaExchangeDocumentStates.Rejected, MarkirovkaExchangeDocumentTicket.States.Moderation, "Превышено число попыток")]
        [InlineData("<result/>", 0,
            MarkirovkaExchangeDocumentStates.WaitingAnswer, MarkirovkaExchangeDocumentTicket.States.Undefined, null)]
        public void Job72_TicketDecidesTheDocumentState(string ticket, int attempts, MarkirovkaExchangeDocumentStates state, MarkirovkaExchangeDocumentTicket.States ticketState, string message)
        {
            // Every row uses its own stand, so rebinding the marking service affects that row
            // only.
            using (var gism = new GismStand())
            {
                gism.Kernel.Settings.SkipReceiptIncomeDocBeforeSend = true;
                // The marking service is replaced by Answers: every send is accepted and every
                // ticket request returns this row's body wrapped in a response element.
                gism.Kernel.Rebind<IMarkingInteractionService>().ToConstant(new Answers { Ticket = "<response>" + ticket + "</response>" });
                // The document is created and sent at once; Session runs inside the same UI call.
                var doc = gism.Ui(() => gism.Exchange.CreateAndSendDocument("<query/>", Session(gism.Database, "RU-430301-AAA0000004"), true));
                // The attempt count is set after sending and before the exchange, so the exchange
                // starts from it; 101 is the row that reaches the limit.
                doc.NumberOfAttempts = attempts;

                // ManualExchange runs one exchange pass for the document, asking for its ticket.
                gism.ManualExchange(doc);

                Assert.Equal(state, doc.State);
                Assert.Equal(ticketState, doc.Tickets.Single().State);
                Assert.Equal(message, doc.StateMessage);
                // A final rejection from zero attempts adds none, every other row adds one; so
                // moderation at 0 ends at 1, moderation at 101 at 102, and an empty result at 1.
                Assert.Equal(attempts + (state == MarkirovkaExchangeDocumentStates.Rejected && attempts == 0 ? 0 : 1), doc.NumberOfAttempts);
            }
        }

        /// <summary>
        /// The marking system as a fixed answer: every document is taken, every ticket is Ticket.
        /// </summary>
        private class Answers : IMarkingInteractionService
        {
            /// <summary>
            /// Returned unchanged for every ticket request.
            /// </summary>
            public string Ticket;

            /// <summary>
            /// Sending always succeeds with input id 1 and session s, whatever XML is passed.
            /// </summary>
            public string CommunicateMessageTX(string xml, ref string certificateThumbprint) =>
                "<response><success><input_id>1</input_id><session_ui>s</session_ui></success></response>";

            /// <summary>
            /// Ticket requests ignore the query and answer with Ticket.
            /// </summary>
            public string CommunicateMessageRX(string xml, ref string certificateThumbprint) => Ticket;
        }
    }

    /// <summary>
    /// Job 72 for each kind of document, on one stand.
    /// </summary>
    public class GismDocumentKindsTests : IClassFixture<GismStand>
    {
        /// <summary>
        /// IClassFixture gives every row of this class the same GismStand, created once and
        /// disposed after the class.
        /// </summary>
        private readonly GismStand _gism;

        public GismDocumentKindsTests(GismStand gism)
        {
            _gism = gism;
        }

        /// <summary>
        /// Every kind of document the program sends is exported in a form the system reads: its
        /// answer is a ticket, never "unknown document".
        /// </summary>
        [Theory]
        [InlineData(DocumentType.Marking, "mark_signs")]
        [InlineData(DocumentType.RepeatMarking, "mark_signs")]
        [InlineData(DocumentType.Recode, "mark_signs")]
        [InlineData(DocumentType.Sale, "retail_sale")]
        [InlineData(DocumentType.KIZReject, "reject_signs")]
        [InlineData(DocumentType.KIZRejectMarked, "reject_marked_signs")]
        [InlineData(DocumentType.SaleReturn, "return_signs")]
        [InlineData(DocumentType.Move, "move_order")]
        [InlineData(DocumentType.MoveCommitSigns, "move_commit_signs")]
        [InlineData(DocumentType.MoveOrderCommit, "move_order_commit")]
        [InlineData(DocumentType.MoveOrderCancel, "move_order_cancel")]
        [InlineData(DocumentType.Remarking, "remark_signs")]
        public void Job72_EveryDocumentKindIsExportedInAFormTheSystemReads(DocumentType type, string operation)
        {
            // Each kind gets a document holding the same KIZ, built by Document.
            var document = Document(type, new KIZEntity { SignNum = "RU-430301-AAA0000003" });

            // Only the XML file is created; the document is never stored or sent through the
            // exchange.
            var file = _gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>().CreateXmlFile(document);

            var xml = File.ReadAllText(file);
            // The exported query must have exactly one child element, named after the operation.
            Assert.Equal(operation, XDocument.Parse(xml).Root.Elements().Single().Name.LocalName);
            var thumbprint = "";
            var service = _gism.Kernel.Get<IMarkingInteractionService>();
            // The XML is sent straight through the marking service; its success element gives the
            // session and input ids.
            var sent = XElement.Parse(service.CommunicateMessageTX(xml, ref thumbprint)).Element("success");
            // A query_result request for our GLN asks for the ticket of that input.
            var request = new XElement("query", new XElement("query_result", new XElement("sender_gln", GismStand.Gln),
                new XElement("session_ui", (string)sent.Element("session_ui")), new XElement("input_id", (string)sent.Element("input_id"))));
            var result = XElement.Parse(service.CommunicateMessageRX(request.ToString(), ref thumbprint)).Element("result");
            // The ticket must contain no error code 100, which the summary above ties to an
            // unknown document.
            Assert.DoesNotContain(result.Descendants("error_code"), x => x.Value == "100");
        }

        [Theory]
        [InlineData(DocumentType.None)]
        [InlineData(DocumentType.Query)]
        public void Job72_DocumentWithoutAKindIsNotExported(DocumentType type)
        {
            // None and Query are kinds the exporter refuses, with NotSupportedException.
            var document = new MarkingSession { DocumentType = type };
            Assert.Throws<System.NotSupportedException>(() => _gism.Kernel.Get<IDocumentWhichCanExchangeProcessService>().CreateXmlFile(document));
        }

        /// <summary>
        /// Builds a minimal document of the kind with the KIZ; kinds with no case of their own
        /// become marking sessions.
        /// </summary>
        private static ICanExchangeWithGism Document(DocumentType type, KIZEntity kiz)
        {
            var model = new DressModel { GTIN = "4600000000015" };
            // The incoming shipment with order id 1 is the parent of the commit and cancel
            // documents.
            var incoming = new IncomingMoveDocument { OrderId = 1 };
            var position = new IncomingMovePosition { DressModel = model };
            // The incoming position gets only the sign number, on its own KIZ, not the given KIZ
            // entity.
            position.Kiz.SignNum = kiz.SignNum;
            switch (type)
            {
                case DocumentType.Sale:
                    return new SaleDocument { Positions = { new SalePosition { Kiz = kiz, Price = 1000 } } };
                case DocumentType.KIZReject:
                    return new RejectKizDocument { Positions = { new RejectKizDocumentPosition { Kiz = kiz } } };
                case DocumentType.KIZRejectMarked:
                    return new RejectMarkedKizDocument { Positions = { new RejectMarkedKizDocumentPosition { Kiz = kiz } } };
                case DocumentType.SaleReturn:
                    // Sale returns and remarking both use SalesReturnDocumentPosition with the KIZ
                    // and the model.
                    return new ReturnSigns { Positions = { new SalesReturnDocumentPosition { Kiz = kiz, Model = model } } };
                case DocumentType.Remarking:
                    return new SignDetail { Positions = { new SalesReturnDocumentPosition { Kiz = kiz, Model = model } } };
                case DocumentType.Move:
                    // A move needs a receiver GLN besides its position.
                    return new MoveDocument { Receiver = new Organization { GLN = "4600000000022" }, Positions = { new MovePosition { Kiz = kiz } } };
                case DocumentType.MoveCommitSigns:
                    return new MoveCommitSignsDocument { Parent = incoming, Positions = { position } };
                case DocumentType.MoveOrderCommit:
                    return new MoveOrderCommitDocument { Parent = incoming, Positions = { position } };
                case DocumentType.MoveOrderCancel:
                    // The cancel document has no positions, only its parent shipment.
                    return new MoveOrderCancelDocument { Parent = incoming };
                default:
                    // Marking, RepeatMarking and Recode land here; the session keeps the requested
                    // kind as its DocumentType.
                    var session = new MarkingSession { DocumentType = type };
                    session.MarkingItems.Add(new MarkingItem(kiz, model));
                    return session;
            }
        }
    }
}
