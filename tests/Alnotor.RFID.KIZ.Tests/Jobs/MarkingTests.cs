/*
 * Tests binding KIZ records to stock rows through the marking manager, reading and writing tags
 * through the RFID service, handling marking documents, importing terminal documents and scanning
 * label templates. Most tests start from a fresh TestKernel, which supplies the database, the
 * settings and the message list; the WarehouseStock helpers create the templates, stock rows and
 * KIZ records. Reader and Terminal write files and point the kernel's settings at them, so each
 * must be called before the service that reads those settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Alnotor.Core.Helpers;
using Alnotor.Infrastructure;
using Alnotor.RFID;
using Alnotor.RFID.GS1;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Managers.EntityFramework;
using Alnotor.RFID.KIZ.WPF.Services;
using Newtonsoft.Json;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 50-58: marking with RFID tags, marking documents, labels. The marking screens and the
    /// reader dialogs need WPF, and the reader refuses without a licence, so the tests go to that
    /// refusal and do the rest with the managers and services the view models call.
    /// </summary>
    public class MarkingTests
    {
        /// <summary>
        /// Shared by the fixtures and by the InlineData rows, so a row that differs from these
        /// values fails one check of the terminal import.
        /// </summary>
        const string Gtin = "4600000000015";
        /// <summary>
        /// Terminal documents carry this full TID, while the stored KIZ in Job56 keeps only its
        /// first eight characters.
        /// </summary>
        const string Tid = "E2801160200074CF085A0919";
        const string SignNum = "RU-430301-AAA0000050";

        [Fact]
        public void Job50_MarkingBindsTheKizToTheItemWithTheSgtinOfItsGtin()
        {
            var kernel = new TestKernel();
            // The stock row starts with two unmarked pieces: after one marking the assertions
            // expect one unmarked and one marked.
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 50"), 0, 2, gtin: Gtin);
            var kiz = WarehouseStock.Kiz(kernel, SignNum);

            // ReaderWritingViewModel: the SGTIN-96 of the item's GTIN and the serial of the tag's TID,
            // written to the tag and kept with the KIZ.
            var epc = Epc.FromSGTIN((byte)EpcFilterValue.SGTIN_PointOfSaleTradeItem, remain.DressModel.GTIN, 0x085A0919);
            kiz.SignTID = Tid;
            kiz.WritedTagId = epc.BinaryString;
            // SGTIN96 holds the tag id as a binary string, which the assertion below expects to be
            // 96 characters long.
            kiz.SGTIN96 = HEXHelper.HexToBinaryString(kiz.WritedTagId);
            // MarkingViewModel.WriteInDB
            var session = new MarkingSession(MarkingItemProductType.Standard) { MarkingRest = false };
            kernel.Database.MarkingSessions.Add(session);
            var item = kernel.Database.DatabaseManagerFactory.MarkingManager.MarkItem(session, remain, kiz, MarkingItemProductType.Standard);

            // Decoding the written tag id must give back an SGTIN with the item's GTIN and the
            // serial passed to FromSGTIN.
            var written = Assert.IsType<Epc.Sgtin>(Epc.Decode(kiz.WritedTagId));
            Assert.Equal(Gtin, written.EAN13);
            Assert.Equal(0x085A0919UL, written.Serial);
            Assert.Equal(96, kiz.SGTIN96.Length);
            Assert.Same(remain, kiz.Owner);
            // One piece moves from unmarked to marked: 2 becomes 1 unmarked and 1 marked.
            Assert.Equal(1, remain.UnmarkedCount);
            Assert.Equal(1, remain.MarkedCount);
            Assert.Same(item, Assert.Single(session.MarkingItems));
            // Stored counts what the save left in the database, not just the in-memory session.
            Assert.Equal(1, WarehouseStock.Stored(kernel, c => c.MarkingItems.Count(x => x.KIZEntity.SignNum == SignNum)));

            // MarkingViewModel.MarkingItems, made after the first item, follows the session.
            var shown = new System.Waf.Applications.SynchronizingCollection<MarkingItem, MarkingItem>(session.MarkingItems, x => x);
            // A second KIZ marked after the view was built; shown.Count of 2 proves the view picks
            // up items added later.
            kernel.Database.DatabaseManagerFactory.MarkingManager.MarkItem(session, remain, WarehouseStock.Kiz(kernel, "RU-430301-AAA0000051"), MarkingItemProductType.Standard);
            Assert.Equal(2, shown.Count);
        }

        /// <summary>
        /// Runs once with the stock row in the warehouse and once with it in a store.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job50_AnItemWithNoUnmarkedPieceGetsOneWhereItIs(bool inStore)
        {
            var kernel = new TestKernel();
            var store = inStore ? new Store { Name = "Магазин" } : null;
            if (inStore)
                kernel.Database.Stores.Add(store);
            // With zero unmarked pieces there is nothing to move, so the manager has to create the
            // marked piece itself.
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 50"), 0, 0, store, Gtin);

            kernel.Database.DatabaseManagerFactory.MarkingManager.MarkItem(new MarkingSession(), remain, WarehouseStock.Kiz(kernel, SignNum), MarkingItemProductType.Standard);

            Assert.Equal(0, remain.UnmarkedCount);
            Assert.Equal(1, remain.MarkedCount);
            // The piece stays on the same stock row: no second row for the same model is created,
            // wherever the row is.
            Assert.Same(remain, kernel.Database.Remains.Single(x => x.DressModel == remain.DressModel));
        }

        [Fact]
        public void Job50_AMarkedKizIsNotMarkedAgain()
        {
            var kernel = new TestKernel();
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 50"), 0, 2, gtin: Gtin);
            var kiz = WarehouseStock.Kiz(kernel, SignNum);
            var manager = kernel.Database.DatabaseManagerFactory.MarkingManager;
            manager.MarkItem(new MarkingSession(), remain, kiz, MarkingItemProductType.Standard);

            // The test expects a second marking of the same KIZ to throw this exception and to
            // leave the counts unchanged.
            Assert.Throws<NotImplementedException>(() => manager.MarkItem(new MarkingSession(), remain, kiz, MarkingItemProductType.Standard));
            // Still one unmarked piece of the two, as after the first marking.
            Assert.Equal(1, remain.UnmarkedCount);
        }

        [Fact]
        public void Job50_TheUnlicensedReaderRefusesToWriteTheTag()
        {
            var kernel = new TestKernel();
            var rfid = kernel.Get<IRfidService>();
            var file = Reader(kernel);
            try
            {
                // SeeTag reads the simulated tag directly through RfidReader, so the TID is known
                // without going through the licensed service.
                var tag = SeeTag(file);
                var epc = Epc.FromSGTIN((byte)EpcFilterValue.SGTIN_PointOfSaleTradeItem, Gtin, tag.TID.McsSerialValue);

                // The write through the service is refused because no licence is present, as the
                // message checked below shows.
                Assert.False(rfid.Write(tag.TagId, tag.TID, tag.EPCUIIBANK.PC, epc));

                Assert.Contains(kernel.Messages.Messages, x => x.Contains("не лицензирован"));
                // The reader's file must not contain the new EPC, which proves nothing reached the
                // tag.
                Assert.DoesNotContain(epc.BinaryString, File.ReadAllText(file));
            }
            finally
            {
                // Runs even when an assertion fails, so the reader opened through the service is
                // always closed.
                rfid.CloseReader();
            }
        }

        [Fact]
        public void Job51_StockIsMarkedWithThePreEncodedKizOfTheTagTid()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 51"), 0, 1, gtin: Gtin);
            // A pre-encoded tag id stored with the KIZ; the test checks that marking keeps it as
            // is.
            var encoded = Epc.FromSGTIN((byte)EpcFilterValue.SGTIN_PointOfSaleTradeItem, Gtin, 7).BinaryString;
            // IsUnify marks the KIZ as one whose tag was encoded beforehand, the case MarkUnify
            // handles.
            db.KIZEntities.Add(new KIZEntity { SignNum = SignNum, SignTID = Tid, IsUnify = true, WritedTagId = encoded });

            // MarkingViewModel.MarkUnify: the KIZ of the tag read; nothing is written to the tag.
            var kiz = db.KIZEntities.FirstOrDefault(x => x.SignTID == Tid);
            var session = new MarkingSession(MarkingItemProductType.Standard) { MarkingRest = true };
            db.MarkingSessions.Add(session);
            db.DatabaseManagerFactory.MarkingManager.MarkItem(session, remain, kiz, MarkingItemProductType.Standard);

            Assert.Equal(SignNum, kiz.SignNum);
            Assert.Same(remain, kiz.Owner);
            // Marking must keep the stored tag id rather than write a new one.
            Assert.Equal(encoded, kiz.WritedTagId);
            Assert.Equal(1, remain.MarkedCount);
        }

        [Fact]
        public void Job52_TheUnlicensedReaderRefusesToReadTags()
        {
            var kernel = new TestKernel();
            var rfid = kernel.Get<IRfidService>();
            Reader(kernel);
            try
            {
                // DressModelViewViewModel.ShowDialog opens the window when there is a reader;
                // RFIDBehavior then starts reading.
                Assert.NotNull(rfid.GetReader(true));

                // Reading is refused, and the callback is never needed.
                Assert.False(rfid.StartRead(tag => { }, true));

                Assert.Contains(kernel.Messages.Messages, x => x.Contains("не лицензирован"));
            }
            finally
            {
                rfid.CloseReader();
            }
        }

        [Fact]
        public void Job53_AnEmptyMarkingDocumentIsAddedAndDeleted()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;

            // MarkingDocumentsViewModel.AddSession, then DeleteSelectedSession of the empty one
            var session = new MarkingSession();
            db.MarkingSessions.Add(session);
            db.SaveChangeAndRejectInvalidChanges(true, false);
            // An empty session appears as a document with zero rows.
            var doc = Assert.Single(db.MarkingSessions.Select(x => new DocExchangeDataModel(x, null, null)));
            Assert.Equal(0, doc.RowCount);
            Assert.Equal(1, WarehouseStock.Stored(kernel, c => c.MarkingSessions.Count()));

            db.MarkingSessions.Remove(session);
            // Removing the session and saving again must delete it from the stored data as well.
            db.SaveChangeAndRejectInvalidChanges(true, false);

            Assert.Equal(0, WarehouseStock.Stored(kernel, c => c.MarkingSessions.Count()));
        }

        [Fact]
        public void Job54_AMarkedKizIsAddedToASessionOnceAndItsPositionRemoved()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 54"), 0, 1, gtin: Gtin);
            var kiz = WarehouseStock.Kiz(kernel, SignNum);
            // Cast to the concrete manager, since AddToMovementsAndSession is called on it
            // directly.
            var manager = (MarkingManager)db.DatabaseManagerFactory.MarkingManager;
            var marking = new MarkingSession();
            db.MarkingSessions.Add(marking);
            manager.MarkItem(marking, remain, kiz, MarkingItemProductType.Standard);
            var session = new MarkingSession();
            db.MarkingSessions.Add(session);

            // MarkingPositionsViewModel.AddMarkedItem: the KIZ is counted as marked only once
            manager.AddToMovementsAndSession(session, new MarkingItem(kiz, kiz.Owner.DressModel));
            var item = Assert.Single(session.MarkingItems);
            Assert.Equal(1, remain.MarkedCount);
            // Only one movement with a positive shift exists for this KIZ after both sessions.
            Assert.Single(db.RemainMovements.Where(x => x.KIZ == kiz && x.Shift > 0));

            // RemoveSelectedMarkedItem
            session.MarkingItems.Remove(item);
            db.MarkingItems.Remove(item);
            db.SaveChangeAndRejectInvalidChanges(true, false);
            // After the removal one stored item remains for this KIZ, the one from the first
            // marking session.
            Assert.Equal(1, WarehouseStock.Stored(kernel, c => c.MarkingItems.Count(x => x.KIZEntity.SignNum == SignNum)));

            // A KIZ bound from the marking system ("Привязка КИЗ из ГИСМ") is counted once as well.
            var bound = WarehouseStock.Kiz(kernel, "RU-430301-AAA0000054");
            // This stock row has no GTIN given, unlike the rows marked through MarkItem.
            var boundTo = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 54-2"), 0, 1);
            var sync = new GismStokedMarkedKizSyncSession();
            db.GismStokedMarkedKizSyncSessions.Add(sync);
            // The KIZ gets its owner from the synchronisation session, and adding it to the
            // marking session afterwards still leaves the marked count at 1.
            manager.BindKizFromGism(sync, boundTo, bound);
            manager.AddToMovementsAndSession(session, new MarkingItem(bound, boundTo.DressModel));
            Assert.Equal(1, boundTo.MarkedCount);
        }

        /// <summary>
        /// Exports a document once without and once with the marking of existing stock.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job55_AMarkingDocumentIsExportedToXml(bool markingRest)
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 55"), 0, 1, gtin: Gtin);
            var session = new MarkingSession(MarkingItemProductType.Standard) { MarkingRest = markingRest };
            db.MarkingSessions.Add(session);
            // This KIZ also carries the TID, passed as the helper's third argument.
            db.DatabaseManagerFactory.MarkingManager.MarkItem(session, remain, WarehouseStock.Kiz(kernel, SignNum, Tid), MarkingItemProductType.Standard);

            // MarkingHelper.ExportXml
            var file = kernel.Get<IExportService>().Export(kernel.Settings.GLNForMarking, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, session);

            // The export file is written under the program's export folder.
            Assert.StartsWith(KIZApp.Instance.PathToExport, file);
            var xml = XDocument.Load(file).Root;
            Assert.Equal(kernel.Settings.GLNForMarking, (string)xml.Descendants("sender_gln").Single());
            Assert.Equal(SignNum, (string)xml.Descendants("sign_num").Single());
            Assert.Equal(Gtin, (string)xml.Descendants("gtin").Single());
            // The marking_rest element appears only when the session marks existing stock.
            Assert.Equal(markingRest, xml.Descendants("marking_rest").Any());
        }

        [Fact]
        public void Job56_AValidTerminalDocumentBecomesAMarkingDocumentAndLeavesTheTerminal()
        {
            var kernel = new TestKernel();
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 56"), 0, 1, gtin: Gtin);
            // The KIZ keeps only the first eight characters of the TID, which the terminal's full
            // TID starts with.
            var kiz = WarehouseStock.Kiz(kernel, SignNum, Tid.Substring(0, 8));
            var tagId = Epc.FromSGTIN((byte)EpcFilterValue.SGTIN_PointOfSaleTradeItem, Gtin, 56).BinaryString;
            // The document carries the same KIZ, GTIN and TID as the stock, so every check passes.
            var document = Terminal(kernel, SignNum, Gtin, Tid, tagId);

            kernel.Get<ImportTsdMarkingDocumentService>().Import();

            var item = Assert.Single(Assert.Single(kernel.Database.MarkingSessions).MarkingItems);
            // An imported document gives its items the Imported product type, not Standard.
            Assert.Equal(MarkingItemProductType.Imported, item.ProductType);
            Assert.Same(remain, kiz.Owner);
            Assert.Equal(tagId, kiz.WritedTagId);
            // A document that is imported is removed from the terminal's folder.
            Assert.False(File.Exists(document));
        }

        /// <summary>
        /// Each row changes one field of the valid document: an unknown KIZ, another GTIN, or a TID
        /// that does not start with the KIZ's stored TID; the last row adds a second item with an
        /// unknown KIZ after a valid one.
        /// </summary>
        [Theory]
        [InlineData("RU-430301-AAA0000099", Gtin, Tid)]
        [InlineData(SignNum, "4600000000022", Tid)]
        [InlineData(SignNum, Gtin, "E200341201")]
        [InlineData(SignNum, Gtin, Tid, "RU-430301-AAA0000099")]
        public void Job56_ATerminalDocumentThatFailsACheckStaysOnTheTerminal(string signNum, string gtin, string tid, string nextSignNum = null)
        {
            var kernel = new TestKernel();
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 56"), 0, 1, gtin: Gtin);
            var kiz = WarehouseStock.Kiz(kernel, SignNum, Tid.Substring(0, 8));
            // The tag id is not checked by the failing cases, so a short value is enough.
            var document = Terminal(kernel, signNum, gtin, tid, "3034", nextSignNum);

            kernel.Get<ImportTsdMarkingDocumentService>().Import();

            Assert.Empty(kernel.Database.MarkingSessions);
            // The file stays on the terminal, so the document can be fixed and imported again.
            Assert.True(File.Exists(document));
            // The failure is reported as exactly one error notice.
            Assert.Equal(NotifyLevel.Error, kernel.Get<INotificationService>().Notifies.OfType<Notify>().Single().Level);
            // A KIZ marked before the failing item of its document is unmarked again.
            Assert.Null(kiz.Owner);
            Assert.Equal(1, remain.UnmarkedCount);
        }

        [Fact]
        public void Job57_TheBuiltInLabelIsFoundAndAFileThatIsNoLabelSkipped()
        {
            // Without an argument the scan finds the built-in KizLabel template.
            Assert.Contains(TestApp.App.ScanForTemplates(), x => x.Name == "KizLabel");

            var folder = Path.Combine(TestApp.DataFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Цены"));
            // A copy of a real label in a subfolder, renamed, so the scan is expected to search
            // subfolders and name the template after its file.
            File.Copy(Path.Combine(TestApp.App.LabelsFolder, "KizLabel.xaml"), Path.Combine(folder, "Цены", "Цена.xaml"));
            // A XAML file whose root is a Window is no label and must be skipped.
            File.WriteAllText(Path.Combine(folder, "Окно.xaml"), "<Window xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" />");

            // Only the copied label is found, under its file name without the extension.
            Assert.Equal(new[] { "Цена" }, TestApp.App.ScanForTemplates(folder).Select(x => x.Name));
        }

        [Fact]
        public void Job57_AStockRowWithoutKizGivesTheLabelItsModel()
        {
            var kernel = new TestKernel();
            var remain = WarehouseStock.Stock(kernel, WarehouseStock.Template(kernel, "Шуба 57"), 0, 1, gtin: Gtin);

            // No KIZ is given, so the label data comes from the stock row's model alone.
            IPrintLabelData label = new WarehouseItemDataModel(null, new[] { remain }, kernel.Database, m => { }, m => { }, () => { });

            Assert.Equal(Gtin, label.GTIN);
            Assert.Equal(remain.DressModel.FullName, label.FullName);
            Assert.Equal(remain.DressModel.Size.Name, label.Size);
            Assert.Equal(1000, label.Price);
            // Without a KIZ there is neither a KIZ number nor an EPC for the label.
            Assert.Null(label.KIZ);
            Assert.Null(label.EPC);
        }

        /// <summary>
        /// A simulated reader with one tag, set in the profile's settings.
        /// </summary>
        private static string Reader(TestKernel kernel)
        {
            var folder = Path.Combine(TestApp.DataFolder, "readers");
            Directory.CreateDirectory(folder);
            // A new file name per call, so tests do not share one simulated reader.
            var file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".json");
            // The simulated reader sees one tag with the shared TID and no button presses.
            File.WriteAllText(file, JsonConvert.SerializeObject(new { ButtonPresses = 0, Tags = new[] { new { Tid, Epc = "3000000000000000000000AA" } } }));
            kernel.Settings.RfidReaderUrl = "sim://" + file;
            return file;
        }

        /// <summary>
        /// The tag in the reader's field, seen by the reader itself.
        /// </summary>
        private static RfidTag SeeTag(string file)
        {
            // The event is set from the TagRead handler and lets the test wait for the first tag.
            using (var seen = new ManualResetEventSlim())
            using (var reader = RfidReader.GetReader("sim://" + file))
            {
                RfidTag tag = null;
                // Keeps only the first tag of the first read event.
                reader.TagRead += (sender, e) => { tag = e.Tags.First(); seen.Set(); };
                reader.Connect();
                reader.LookupTagsBegin(-1, 0, true, false, false, 0, 1, 8, 0);
                // Fails the test if no tag is seen within five seconds, instead of hanging.
                Assert.True(seen.Wait(5000));
                // The tag is returned after the reader is disposed; the caller uses only its data.
                return tag;
            }
        }

        /// <summary>
        /// A terminal database, set in the profile's settings, with one marking document of one
        /// item; returns the document's file.
        /// </summary>
        private static string Terminal(TestKernel kernel, string signNum, string barcode, string tid, string tagId, string nextSignNum = null)
        {
            // Each call makes its own folder under the terminal base folder, so documents of other
            // tests are not imported.
            var folder = Path.Combine(AppsManager.BaseFolder, Guid.NewGuid().ToString("N"));
            var documents = Path.Combine(folder, "Documents", "Маркировка");
            Directory.CreateDirectory(documents);
            File.WriteAllText(Path.Combine(folder, "Products.json"), JsonConvert.SerializeObject(new[] { new { Id = "P1", Name = "Шуба" } }));
            // A null nextSignNum is dropped, so the document has one item, or two when a second
            // KIZ is given.
            var items = new[] { signNum, nextSignNum }.Where(x => x != null)
                .Select(x => new { ProductId = "P1", Fields = new Dictionary<string, string> { { "КИЗ", x }, { "ШК", barcode }, { "TID", tid }, { "TagId", tagId } } });
            var file = Path.Combine(documents, "1.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new { Name = "Маркировка 1", CurrentItems = items }));
            // The import service finds the terminal through this setting.
            kernel.Settings.MobileSmartsConnectionString = folder;
            return file;
        }
    }
}
