/*
 * Tests for outgoing and incoming shipments, each run on its own TradeKernel inside a using block.
 * The helpers share one path: Ship builds a selling document with one position per KIZ and saves
 * it through MovesManager. EnqueueIncoming queues another participant's order for the profile's
 * marking GLN, and Receive runs an exchange and waits until that order is stored. Outgoing tests
 * mark their KIZ with StartGism and MarkInGism, then call SendDocument and WaitForAnswers before
 * they read LastExchangeDocument.State. Incoming tests confirm or cancel the received document,
 * then read its status through IncomingMoveDocumentDataModel.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.DataModels.Moves;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject;
using OfficeOpenXml;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Wholesale shipments and incoming shipments (jobs 66-71), from the moves manager, the Excel
    /// service and the exchange service the shipment screens call, doing what their view models
    /// and data models do.
    /// </summary>
    public class ShipmentJobsTests
    {
        /// <summary>
        /// This one GLN is the receiver of every outgoing shipment and the sender_gln of every
        /// incoming one, so one organization acts as both buyer and supplier.
        /// </summary>
        private const string BuyerGln = "4607777777775";

        /// <summary>
        /// A shipment as the shipment screen saves it: one position per KIZ at the model's price.
        /// </summary>
        private static MoveDocument Ship(TradeKernel kernel, params KIZEntity[] kizes)
        {
            // "ОТ-1" is the number that Job68 expects in cell (26, 50) of the Torg12 sheet.
            var doc = new MoveDocument
            {
                MoveDocNum = "ОТ-1",
                Receiver = new Organization { GLN = BuyerGln, FullName = "ООО Покупатель", INN = "7700000000" },
                TurnoverType = TurnoverTypeEnum.Selling
            };
            foreach (var kiz in kizes)
            {
                // Each position takes its price from the KIZ owner's dress model, and SalesManager
                // works out the NDS from that price.
                var price = kiz.Owner.DressModel.Price;
                doc.Positions.Add(new MovePosition { Kiz = kiz, Price = price, Nds = kernel.Managers.SalesManager.GetNDS(price) });
            }
            // Saving takes the goods out of stock. Job67 sees the owner's MarkedCount at 0
            // straight after this call, and Job66 sees it go back to 1 once the document is
            // deleted.
            kernel.Managers.MovesManager.SaveDocument(doc, new MovePosition[0]);
            return doc;
        }

        /// <summary>
        /// Another participant's shipment to this profile, in the stand-in's queue (action 30).
        /// </summary>
        private static void EnqueueIncoming(TradeKernel kernel, int orderId, params string[] signNums)
        {
            // The order is queued for the profile's own GLNForMarking. Each sign_tid is "E280"
            // plus the last four characters of the sign number, so "RU-430301-ACA0000001" gives
            // "E2800001". Receive looks the order up by order_id, so each test passes its own id.
            kernel.Enqueue(kernel.Settings.GLNForMarking, 30, new XElement("item_body",
                new XElement("order_id", orderId),
                new XElement("move_order",
                    new XElement("sender_gln", BuyerGln),
                    new XElement("move_date", "2024-03-01T10:00:00"),
                    new XElement("move_doc_num", "П-" + orderId),
                    new XElement("move_doc_date", "2024-03-01T00:00:00"),
                    new XElement("turnover_type", 1),
                    new XElement("order_details", signNums.Select(n => new XElement("sign",
                        new XAttribute("cost", "30000.00"), new XAttribute("vat_value", "6000.00"),
                        new XElement("sign_num", n), new XElement("sign_tid", "E280" + n.Substring(n.Length - 4)))))),
                new XElement("sender_info",
                    new XElement("organisation_name", "ООО Меховщик"),
                    new XElement("ul", new XElement("inn", "7800000000"), new XElement("kpp", "780001001")))));
        }

        /// <summary>
        /// Asks the stand-in for incoming documents as the incoming list's button does.
        /// </summary>
        private static IncomingMoveDocument Receive(TradeKernel kernel, int orderId)
        {
            // WaitForExchange blocks until the database holds the order. Single then throws if the
            // manager's incoming list has the order twice or not at all.
            kernel.Exchange.ExchangeWithGISM();
            kernel.WaitForExchange(() => kernel.Database.IncomingMoveDocuments.Any(x => x.OrderId == orderId));
            return kernel.Managers.MovesManager.IncomingMovesList.Single(x => x.OrderId == orderId);
        }

        [Fact]
        public void Job66_ShipmentListAndDeletingPutsPositionsBack()
        {
            using (var kernel = new TradeKernel())
            {
                // Only the first KIZ returned by Stock is used here.
                var kiz = kernel.Stock(null, 30000, "RU-430301-ABA0000001")[0];
                var doc = Ship(kernel, kiz);
                var moves = kernel.Managers.MovesManager;

                // Assert.Same requires the list to hold the saved instance itself. A document that
                // has not been sent can still be edited.
                Assert.Same(doc, moves.MovesList.Single());
                Assert.True(doc.CanEditDocument());

                // Deleting puts the position back in stock and records a remain movement described
                // "Отмена отгрузки".
                moves.DeleteDocument(doc);

                Assert.Empty(moves.MovesList);
                Assert.Equal(1, kiz.Owner.MarkedCount);
                Assert.Equal("Отмена отгрузки", kernel.Database.RemainMovements.Last().Description);
            }
        }

        [Fact]
        public void Job67_ShipmentTakesStockIsSentAndLocked()
        {
            using (var kernel = new TradeKernel())
            {
                // The KIZ are marked in GISM before shipping. The rejection test below does the
                // same, so the only thing it changes is the missing receiver GLN.
                kernel.StartGism();
                var kizes = kernel.Stock(null, 30000, "RU-430301-ABB0000001", "RU-430301-ABB0000002");
                kernel.MarkInGism(kizes);

                var doc = Ship(kernel, kizes);
                Assert.Equal(0, kizes[0].Owner.MarkedCount);
                // Saving the shipment marks its receiver as a favorite.
                Assert.True(doc.Receiver.Favorite);

                kernel.Exchange.SendDocument(doc);
                kernel.WaitForAnswers(doc);

                // Sucess is spelled as in the enum. Once the exchange succeeds, the document is
                // locked against editing.
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, doc.LastExchangeDocument.State);
                Assert.False(doc.CanEditDocument());
            }
        }

        [Fact]
        public void ShipmentToBuyerWithoutGlnIsRejectedAndStaysEditable()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                var kizes = kernel.Stock(null, 30000, "RU-430301-ABC0000001");
                kernel.MarkInGism(kizes);
                var doc = Ship(kernel, kizes);
                // The GLN is cleared after saving and before sending, so the document goes out
                // without a receiver GLN. It comes back Rejected and, unlike Job67, stays
                // editable.
                doc.Receiver.GLN = null;

                kernel.Exchange.SendDocument(doc);
                kernel.WaitForAnswers(doc);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Rejected, doc.LastExchangeDocument.State);
                Assert.True(doc.CanEditDocument());
            }
        }

        [Fact]
        public void Job68_Torg12IsFilledIntoTheTemplate()
        {
            using (var kernel = new TradeKernel())
            {
                // The KIZ are passed in with ...0002 first, yet the assertion below expects
                // ...0001 in cell (31, 20).
                var doc = Ship(kernel, kernel.Stock(null, 30000, "RU-430301-ABD0000002", "RU-430301-ABD0000001"));

                // ExportTorg12 returns file paths, and Single asserts that two positions fit in
                // one file.
                var file = kernel.Get<IExcelService>().ExportTorg12(doc).Single();

                using (var package = new ExcelPackage(new FileInfo(file)))
                {
                    // The template has one sheet named "1". Row 32 holds the position number "2"
                    // in column 1, the model name with its price in column 4, and the price as the
                    // double 30000 in column 60.
                    var sheet = package.Workbook.Worksheets.Single();
                    Assert.Equal("1", sheet.Name);
                    Assert.Equal("ОТ-1", sheet.Cells[26, 50].Text);
                    Assert.Equal("RU-430301-ABD0000001", sheet.Cells[31, 20].Text);
                    Assert.Equal("2", sheet.Cells[32, 1].Text);
                    Assert.Equal("Шуба норковая 30000", sheet.Cells[32, 4].Text);
                    Assert.Equal(30000d, sheet.Cells[32, 60].Value);
                }
            }
        }

        /// <summary>
        /// Up to 21 positions fit on sheet "1". 40 positions need sheets "1" and "2", and 70 need
        /// "1" to "3".
        /// </summary>
        [Theory]
        [InlineData(21, new[] { "1" })]
        [InlineData(40, new[] { "1", "2" })]
        [InlineData(70, new[] { "1", "2", "3" })]
        public void Torg12PutsRowsPastThe21stOnFurtherSheets(int rows, string[] sheets)
        {
            using (var kernel = new TradeKernel())
            {
                // Sign numbers are "RU-430301-ABE" plus a seven-digit index, so i = 5 gives
                // "RU-430301-ABE0000005".
                var kizes = kernel.Stock(null, 1000, Enumerable.Range(1, rows).Select(i => "RU-430301-ABE" + i.ToString("D7")).ToArray());
                var doc = Ship(kernel, kizes);

                var file = kernel.Get<IExcelService>().ExportTorg12(doc).Single();

                using (var package = new ExcelPackage(new FileInfo(file)))
                {
                    Assert.Equal(sheets, package.Workbook.Worksheets.Select(x => x.Name));
                    // The query scans column 1 of rows 4 through 57 on every sheet, since Range(4,
                    // 54) yields 54 rows. It keeps the text values that parse as integers and
                    // sorts them. They must equal 1..rows, so every position is numbered exactly
                    // once across the sheets, with no gaps.
                    var numbers = package.Workbook.Worksheets.SelectMany(x => Enumerable.Range(4, 54).Select(r => x.Cells[r, 1].Value as string))
                        .Where(x => int.TryParse(x, out _)).Select(int.Parse).OrderBy(x => x);
                    Assert.Equal(Enumerable.Range(1, rows), numbers);
                }
            }
        }

        [Fact]
        public void Job69_IncomingShipmentComesFromTheQueue()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                EnqueueIncoming(kernel, 501, "RU-430301-ACA0000001", "RU-430301-ACA0000002");

                var doc = Receive(kernel, 501);

                Assert.Equal("П-501", doc.MoveDocNum);
                Assert.Equal("ООО Меховщик", doc.Sender.FullName);
                // Positions keep the order of the order_details elements, and a freshly received
                // document has the status NEW.
                Assert.Equal(new[] { "RU-430301-ACA0000001", "RU-430301-ACA0000002" }, doc.Positions.Select(x => x.Kiz.SignNum));
                Assert.Equal(IncomingDocumentStatus.NEW, new IncomingMoveDocumentDataModel(doc).Status);
            }
        }

        [Fact]
        public void Job70_AcceptedShipmentIsCommittedAndDone()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                EnqueueIncoming(kernel, 502, "RU-430301-ACB0000001", "RU-430301-ACB0000002");
                var doc = Receive(kernel, 502);

                // IncomingMoveDocumentDataModel.Save with both positions confirmed.
                var signs = new MoveCommitSignsDocument(doc);
                // The signs document and the commit document both refer to the incoming document,
                // and each received position is added to both. Both are stored before they are
                // sent.
                var commit = new MoveOrderCommitDocument(doc, signs);
                foreach (var position in doc.Positions)
                {
                    signs.Positions.Add(position);
                    commit.Positions.Add(position);
                }
                kernel.Database.MoveCommitSignsDocuments.Add(signs);
                kernel.Database.MoveOrderCommitDocuments.Add(commit);
                kernel.Database.SaveChanges();
                // SendDocuments sends the pair in one call and WaitForAnswers waits for both
                // answers. When both succeed, the data model reports DONE.
                kernel.Exchange.SendDocuments(signs, commit);
                kernel.WaitForAnswers(signs, commit);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, signs.LastExchangeDocument.State);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, commit.LastExchangeDocument.State);
                Assert.Equal(IncomingDocumentStatus.DONE, new IncomingMoveDocumentDataModel(doc).Status);
            }
        }

        [Fact]
        public void Job71_RejectedShipmentIsCancelled()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                EnqueueIncoming(kernel, 503, "RU-430301-ACC0000001");
                var doc = Receive(kernel, 503);

                // IncomingMoveDocumentDataModel.Reject.
                var cancel = new MoveOrderCancelDocument(doc);
                // The cancel document is stored and then sent. After a successful answer, the
                // incoming document reads CANCELED and is locked.
                kernel.Database.MoveOrderCancelDocuments.Add(cancel);
                kernel.Database.SaveChanges();
                kernel.Exchange.SendDocument(cancel);
                kernel.WaitForAnswers(cancel);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, cancel.LastExchangeDocument.State);
                var model = new IncomingMoveDocumentDataModel(doc);
                Assert.Equal(IncomingDocumentStatus.CANCELED, model.Status);
                Assert.True(model.IsLocked);
            }
        }
    }
}
