/*
 * Follows the KIZ stock screens through the managers and services they call: listing free and
 * stocked KIZ, adding single numbers and ranges, deleting and recovering, detaching a KIZ from its
 * piece, syncing with GISM, and writing off marked and unmarked KIZ with the documents sent to
 * GISM. Kernel binds the two GISM exchange services as singletons on a fresh TestKernel. FreeKiz
 * and MarkedKiz create the KIZ the tests start from; MarkedKiz also adds one piece to remains and
 * marks it in a new session. Tests that reach GISM or GS1 run inside a StockHosts scope built with
 * the signs the remote side should know. Send polls until the exchange document reaches the
 * success state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Waf.Applications;
using System.Xml.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 35-43: the KIZ stock. Its screens are WPF here (view models built through
    /// ViewModelLocator; the KIZ list's collection is a WPF collection view), so the tests follow
    /// them through the managers and services they call, against the GISM stand-in.
    /// </summary>
    public class KizStockTests
    {
        /// <summary>
        /// The kernel with the GISM exchange services as ViewModelLocator binds them.
        /// </summary>
        private static TestKernel Kernel()
        {
            var kernel = new TestKernel();
            kernel.Bind<IMarkingExchangeService>().To<MarkingExchangeService>().InSingletonScope();
            kernel.Bind<IDocumentWhichCanExchangeProcessService>().To<DocumentWhichCanExchangeProcessService>().InSingletonScope();
            return kernel;
        }

        private static KIZEntity FreeKiz(TestKernel kernel, string number)
        {
            // The TID is a fixed prefix plus the number's last ten characters, so
            // RU-430301-AAA0000001 gives E2801170AAA0000001. A number shorter than ten characters
            // makes Substring throw. EmitOrderId 17 is parsed as an integer in Job43.
            var kiz = new KIZEntity { SignNum = number, SignTID = "E2801170" + number.Substring(number.Length - 10), EmitOrderId = "17" };
            kernel.Database.KIZEntities.Add(kiz);
            kernel.Database.SaveChanges();
            return kiz;
        }

        /// <summary>
        /// A KIZ marked with one piece of the model that came to the store (null: the warehouse).
        /// </summary>
        private static KIZEntity MarkedKiz(TestKernel kernel, string number, DressModel model, Store store = null)
        {
            var kiz = FreeKiz(kernel, number);
            // Adds one unmarked piece of the model to remains at the store, then takes the single
            // remain row for that model and store to mark.
            kernel.Managers.RemainsManager.AddToRemains(model, 1, store);
            var remain = kernel.Database.Remains.Single(r => r.DressModel == model && r.Store == store);
            var session = new MarkingSession();
            kernel.Database.MarkingSessions.Add(session);
            // MarkItem binds the KIZ to that remain. The session is added to the database here
            // without a separate save.
            kernel.Managers.MarkingManager.MarkItem(session, remain, kiz);
            return kiz;
        }

        private static string Notices(TestKernel kernel)
        {
            // Joins each Notify's header and message, one per line, so a test can search every
            // notice with a single Contains.
            return string.Join("\n", kernel.Get<INotificationService>().Notifies.OfType<Notify>().Select(n => n.Header + " " + n.Message));
        }

        [Fact]
        public void Job35_TheKizListTellsFreeKizFromKizInStockAtEachLocation()
        {
            var kernel = Kernel();
            var store = new Store { Name = "Магазин 1" };
            kernel.Database.Stores.Add(store);
            var model = StockHosts.NewModel(kernel, "Модель 1");
            var free = FreeKiz(kernel, "RU-430301-AAA0000001");
            var atWarehouse = MarkedKiz(kernel, "RU-430301-AAA0000002", model);
            var atStore = MarkedKiz(kernel, "RU-430301-AAA0000003", model, store);
            var manager = kernel.Managers.KIZManager;

            // All three KIZ are in the full list, but each other list holds exactly one. The free
            // KIZ is the only unmarked one, and each marked KIZ is for sale only at its own
            // location, with null standing for the warehouse.
            Assert.Equal(3, manager.KIZList.Count);
            Assert.Equal(new[] { free }, manager.UnmarkedKIZList);
            Assert.Equal(new[] { atWarehouse }, manager.KIZListForSale((Store)null));
            Assert.Equal(new[] { atStore }, manager.KIZListForSale(store));
        }

        [Fact]
        public void Job36_AKizNumberIsNormalisedAndAddedOnceWithItsType()
        {
            var kernel = Kernel();
            // The fifth KIZ description, which the final assertions show to be a hanging, imported
            // type.
            var type = KIZHelper.GetKIZDescriptions()[4];
            var messages = new List<string>();

            // AddKIZByOneViewModel.Add for a typed number and then for the same number scanned.
            foreach (var input in new[] { " ru 430301.aaa0000001 ", "RU-430301-AAA0000001" })
            {
                var number = input;
                // NormalizeAndValidate rewrites the number in place. The typed form with spaces,
                // lower case and a dot must come out as RU-430301-AAA0000001, the same as the
                // scanned form.
                Assert.True(KIZHelper.NormalizeAndValidate(ref number));
                // The duplicate check ignores case, so the second, scanned copy is refused rather
                // than added again.
                if (kernel.Database.KIZEntities.Any(x => x.SignNum.EqualsIgnoreCase(number)))
                {
                    messages.Add("уже существует");
                    continue;
                }
                kernel.Database.KIZEntities.Add(new KIZEntity { SignNum = number, SignType = type.SignType, OriginId = type.SignOrigin, SignSizeType = type.SignSize });
                kernel.Database.SaveChanges();
                messages.Add("добавлен " + number);
            }

            Assert.Equal(new[] { "добавлен RU-430301-AAA0000001", "уже существует" }, messages);
            var kiz = kernel.Managers.KIZManager.KIZList.Single();
            Assert.Equal(SignTypeEnum.Hanging, kiz.SignType);
            Assert.Equal(SignOriginEnum.Imported, kiz.OriginId);
        }

        [Theory]
        [InlineData("XX-430301-AAA0000001")]
        [InlineData("RU-430301")]
        [InlineData("RU-430301-AAG0000001")]
        [InlineData("RU--430301-AAA0000001")]
        public void WrongKizNumbersAreRefusedAndLeftAsTyped(string input)
        {
            // Each input must be refused and, as the second assertion checks, left exactly as
            // typed. The inputs are a wrong country prefix, a missing third part, a third part
            // with G in place of A, and a doubled hyphen.
            var number = input;
            Assert.False(KIZHelper.NormalizeAndValidate(ref number));
            Assert.Equal(input, number);
        }

        [Fact]
        public void Job37_ARangeOfKizIsAddedInBulk()
        {
            var kernel = Kernel();
            // One number inside the range already exists, so the bulk add has to skip it.
            FreeKiz(kernel, "RU-430301-AAA0000002");

            // What AddKIZRange does for RU, part 1 "430301", part 2 from "AAA0000001" to "AAA0000300":
            // the numbers not in the database yet, added at once (more than 255 after a warning).
            var range = Enumerable.Range(1, 300).Select(i => "RU-430301-AAA" + i.ToString("D7"))
                .Where(n => !kernel.Database.KIZEntities.Any(x => x.SignNum == n))
                .Select(n => new KIZEntity { SignNum = n, SignType = SignTypeEnum.Sewn, OriginId = SignOriginEnum.Inland, SignSizeType = SignSizeEnum.Default })
                .ToList();
            // AddRangeKiz takes the whole list in one call. After saving, the unmarked list holds
            // the 299 new KIZ plus the one added first, which makes 300 distinct numbers.
            kernel.Database.AddRangeKiz(range);
            kernel.Database.SaveChanges();

            Assert.Equal(299, range.Count);
            Assert.Equal(300, kernel.Managers.KIZManager.UnmarkedKIZList.Select(k => k.SignNum).Distinct().Count());
        }

        /// <summary>
        /// KIZManager.Delete and Recover end by refreshing the KIZ grid's collection view, a WPF
        /// ListCollectionView that Mono lacks; what they save comes before it.
        /// </summary>
        private static void UpToTheGrid(Action action)
        {
            // Only a TypeLoadException or FileNotFoundException whose message names
            // PresentationFramework is swallowed. Any other failure of the action still fails the
            // test.
            try
            {
                action();
            }
            catch (Exception ex) when ((ex is TypeLoadException || ex is FileNotFoundException) && ex.Message.Contains("PresentationFramework"))
            {
            }
        }

        [Fact]
        public void Job38_DeletedKizLeaveTheListAndRecoveredOnesComeBack()
        {
            var kernel = Kernel();
            var kizes = new[] { FreeKiz(kernel, "RU-430301-AAA0000001"), FreeKiz(kernel, "RU-430301-AAA0000002") };
            var manager = kernel.Managers.KIZManager;
            // Cast to the concrete Database to reach Filter, the predicate checked below: it
            // returns false for a KIZ after Delete and true again after Recover.
            var database = (WPF.Services.Database)kernel.Database;

            // KIZListViewModel.DeleteSelectedRange, then RecoverSelectedRange for the first.
            foreach (var kiz in kizes)
                UpToTheGrid(() => manager.Delete(kiz));
            Assert.All(kizes, k => Assert.False(database.Filter(k)));
            UpToTheGrid(() => manager.Recover(kizes[0]));

            Assert.True(database.Filter(kizes[0]));
            // The second KIZ was not recovered, so it keeps IsHide set.
            Assert.True(kizes[1].IsHide);
        }

        [Fact]
        public void Job39_DetachingAKizPutsItsPieceBackUnmarked()
        {
            var kernel = Kernel();
            var model = StockHosts.NewModel(kernel, "Модель 1");
            var kiz = MarkedKiz(kernel, "RU-430301-AAA0000001", model);
            // The remain is kept before detaching because UnMarkItem clears kiz.Owner.
            var remain = kiz.Owner;
            // KIZListViewModel.Detach: only a KIZ whose piece is still in stock.
            Assert.Equal(1, model.RemainMovements.Where(m => m.KIZ == kiz).Sum(m => m.Shift));

            // The movements for this KIZ sum to one, so its piece is still in stock. Detaching
            // removes the marking item and records two movements whose descriptions start with
            // cancelling marking. That leaves the remain with 0 marked and 1 unmarked.
            kernel.Managers.MarkingManager.UnMarkItem(kiz);

            Assert.Null(kiz.Owner);
            Assert.Equal(new[] { 0, 1 }, new[] { remain.MarkedCount, remain.UnmarkedCount });
            Assert.Empty(kernel.Database.MarkingItems);
            Assert.Equal(new[] { "Отмена маркировки", "Отмена маркировки (возврат немаркированного)" },
                kernel.Database.RemainMovements.Where(m => m.Description.StartsWith("Отмена")).Select(m => m.Description));
            Assert.Contains(kiz, kernel.Managers.KIZManager.UnmarkedKIZList);
        }

        /// <summary>
        /// GISM knows three KIZ of the company: one the program has, one it lacks, and one marked
        /// with a model whose card is in the GS1 catalogue.
        /// </summary>
        private static StockHosts SyncSetup(TestKernel kernel, out KIZEntity known)
        {
            // The known KIZ is created locally first, so the sync must reuse it instead of making
            // a duplicate.
            known = FreeKiz(kernel, "RU-430301-AAA0000001");
            // Only the third sign carries a GTIN, and that is the one the sync binds to a model.
            var hosts = new StockHosts(kernel,
                StockHosts.Sign("RU-430301-AAA0000001", known.SignTID),
                StockHosts.Sign("RU-430301-AAA0000002", "E2801170000000000000002"),
                StockHosts.Sign("RU-430301-AAA0000003", "E2801170000000000000003", "4601234000017"));
            // Unset cells are written as empty c elements, so each filled value keeps its index in
            // the card.
            var cells = new string[28];
            cells[5] = "Шуба норковая чёрная"; cells[6] = "Шуба"; cells[7] = "Мех-Тест"; cells[8] = "ООО Мех-Тест"; cells[9] = "<643> РОССИЯ";
            cells[12] = "48"; cells[14] = "Норка"; cells[15] = "НЕТ"; cells[16] = "М-15"; cells[17] = "Чёрный";
            // Uses the same gs1/GLN/catalogue.xml layout that Card in the GS1 tests reads, with
            // the card under 4601234000008.
            Directory.CreateDirectory(Path.Combine(hosts.Folder, "gs1", "4601234000008"));
            new XElement("catalogue", new XElement("card", new XAttribute("gtin", "4601234000017"), cells.Select(c => new XElement("c", c ?? ""))))
                .Save(Path.Combine(hosts.Folder, "gs1", "4601234000008", "catalogue.xml"));
            return hosts;
        }

        [Fact]
        public void Job40_SyncWithGismAddsTheMissingKizAndBindsTheMarkedOnesToModels()
        {
            var kernel = Kernel();
            using (SyncSetup(kernel, out var known))
            {
                // KIZesSynchronization returns true when the sync completes.
                Assert.True(kernel.Get<IMarkingExchangeService>().KIZesSynchronization());

                // Sorted by number, the list is the known KIZ, the one missing locally, and the
                // marked one.
                var kizes = kernel.Database.KIZEntities.OrderBy(k => k.SignNum).ToList();
                Assert.Equal(3, kizes.Count);
                Assert.Same(known, kizes[0]);
                Assert.True(kizes.All(k => k.SyncGISM));
                Assert.Equal("E2801170000000000000002", kizes[1].SignTID);
                Assert.Equal(SignTypeEnum.Sewn, kizes[1].SignType);
                Assert.True(kizes[2].IsMarkedInGISM);
                var model = kizes[2].Owner.DressModel;
                // The model created for the marked KIZ takes its GTIN from the sign and its
                // ModelName from cell 16 of the catalogue card, and it is flagged as coming from
                // GISM.
                Assert.Equal(new object[] { "4601234000017", "М-15", true }, new object[] { model.GTIN, model.ModelName, model.FromGism });
                Assert.Equal(1, kizes[2].Owner.MarkedCount);
                // Exactly one KIZSync CSV report is expected in the reports folder, and the notice
                // counts the two KIZ the program lacked.
                Assert.Single(Directory.GetFiles(TestApp.App.PathToReports, "KIZSync_*.csv"));
                Assert.Contains("создано 2 КИЗ", Notices(kernel));
            }
        }

        [Fact]
        public void Job41_TheSyncSessionListsTheKizBoundToModels()
        {
            var kernel = Kernel();
            using (SyncSetup(kernel, out _))
            {
                Assert.True(kernel.Get<IMarkingExchangeService>().KIZesSynchronization());

                // As GismKizSyncSessionViewModel and GismKizSyncItemViewModel show them.
                var sessions = new SynchronizingCollection<GismKizSyncSessionDataModel, GismStokedMarkedKizSyncSession>(
                    kernel.Database.GismStokedMarkedKizSyncSessions, d => new GismKizSyncSessionDataModel(d));
                var session = Assert.Single(sessions);
                Assert.Equal(1, session.RowCount);
                var item = new GismKizSyncItemDataModel(session.MarkedKizSyncSession.SyncItemCollection.Single());
                Assert.Equal(new object[] { "RU-430301-AAA0000003", "4601234000017", true }, new object[] { item.Kiz, item.Gtin, item.ModelFromGism });
            }
        }

        [Fact]
        public void GismSyncWithoutACertificateStopsBeforeChangingAnything()
        {
            var kernel = Kernel();
            var kiz = FreeKiz(kernel, "RU-430301-AAA0000001");
            // Points the certificate setting at none.pfx in the data folder, which the test treats
            // as having no certificate. The sync must then return false and leave the KIZ, its
            // IsMarkedInGISM and the KIZ count unchanged.
            kernel.Settings.MarkingCertificateFile = Path.Combine(TestApp.DataFolder, "none.pfx");

            Assert.False(kernel.Get<IMarkingExchangeService>().KIZesSynchronization());

            Assert.Null(kiz.IsMarkedInGISM);
            Assert.Single(kernel.Database.KIZEntities);
            Assert.Contains("Ошибка при получении всех КИЗ", Notices(kernel));
        }

        /// <summary>
        /// Sends the document as "Сохранить и отправить" does and waits for GISM's ticket.
        /// </summary>
        private static MarkirovkaExchangeDocument Send(TestKernel kernel, ICanExchangeWithGism document)
        {
            // SendDocument returns before GISM answers, so the loop polls LastExchangeDocument
            // every 200 ms for up to 60 seconds. On timeout it returns whatever exchange document
            // is there, possibly null or in another state, for the caller to assert on.
            kernel.Get<IDocumentWhichCanExchangeProcessService>().SendDocument(document);
            var deadline = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < deadline && document.LastExchangeDocument?.State != MarkirovkaExchangeDocumentStates.Sucess)
                Thread.Sleep(200);
            return document.LastExchangeDocument;
        }

        [Fact]
        public void Job42_WritingOffMarkedKizTakesThemOutOfStockAndSendsTheDocument()
        {
            var kernel = Kernel();
            var model = StockHosts.NewModel(kernel, "Модель 1");
            var kiz = MarkedKiz(kernel, "RU-430301-AAA0000001", model);
            using (var hosts = new StockHosts(kernel, StockHosts.Sign(kiz.SignNum, kiz.SignTID, "4600000000015")))
            {
                // The marked KIZ is at the warehouse, so it is listed for sale before the
                // write-off.
                Assert.Contains(kiz, kernel.Managers.KIZManager.KIZListForSale());

                // MarkingRejectDocumentViewModel: a row with the KIZ picked in KizSelectViewModel,
                // saved (stock out), then sent.
                var document = new RejectMarkedKizDocument { DocNumber = kernel.Managers.KIZManager.MarkingRejectDocNum().ToString() };
                document.Positions.Add(new RejectMarkedKizDocumentPosition { Kiz = kiz, RejectType = RejectType.Damaged });
                // Saving the document and recording the reject movement are separate calls.
                // Together they take the piece out of the marked count and hide the KIZ.
                kernel.Managers.KIZManager.SaveMarkingRejectDocument(document, null);
                kernel.Managers.RemainsManager.RejectRemainMovement(kiz);

                Assert.Equal(0, kiz.Owner.MarkedCount);
                Assert.True(kiz.IsHide);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, Send(kernel, document)?.State);
                // On the GISM side the sign is now in the rejected state, and the sent document
                // can no longer be edited.
                Assert.Equal("rejected", (string)hosts.GismSign(kiz.SignNum).Attribute("state"));
                Assert.False(document.CanEditDocument());
            }
        }

        [Fact]
        public void DeletingAnUnsentWriteOffPutsTheKizBackInStock()
        {
            var kernel = Kernel();
            var kiz = MarkedKiz(kernel, "RU-430301-AAA0000001", StockHosts.NewModel(kernel, "Модель 1"));
            var document = new RejectMarkedKizDocument { DocNumber = "1" };
            document.Positions.Add(new RejectMarkedKizDocumentPosition { Kiz = kiz, RejectType = RejectType.Lost });
            kernel.Managers.KIZManager.SaveMarkingRejectDocument(document, null);
            kernel.Managers.RemainsManager.RejectRemainMovement(kiz);

            // MarkingRejectDataModel.Delete, allowed while the document can be edited.
            Assert.True(document.CanEditDocument());
            // The reject movements are cancelled from the document's positions while it still
            // exists, and then the document is deleted. This restores the marked count and the
            // KIZ's visibility.
            kernel.Managers.RemainsManager.CancelRejectRemainMovement(document.Positions.Select(p => p.Kiz).ToList());
            kernel.Managers.KIZManager.DeleteMarkingRejectDocument(document);

            Assert.Equal(1, kiz.Owner.MarkedCount);
            Assert.False(kiz.IsHide);
            Assert.Empty(kernel.Database.RejectMarkedKizDocuments);
            Assert.Contains(kiz, kernel.Managers.KIZManager.KIZListForSale());
        }

        [Fact]
        public void Job43_RejectingAnUnmarkedKizHidesItAndSendsTheDocument()
        {
            var kernel = Kernel();
            var kiz = FreeKiz(kernel, "RU-430301-AAA0000001");
            using (var hosts = new StockHosts(kernel, StockHosts.Sign(kiz.SignNum, kiz.SignTID)))
            {
                Assert.Contains(kiz, kernel.Managers.KIZManager.UnmarkedKIZList);

                // UnMarkingRejectDocumentViewModel: the KIZ picked in KizSelectViewModel, its order
                // of issue as the document's, saved and sent.
                var document = new RejectKizDocument { DocNumber = kernel.Managers.KIZManager.UnMarkingRejectDocNum().ToString(), EmitId = int.Parse(kiz.EmitOrderId) };
                document.Positions.Add(new RejectKizDocumentPosition { Kiz = kiz, RejectType = RejectType.Damaged });
                // Saving alone hides the unmarked KIZ. No remains call follows, because the KIZ
                // has no piece in stock.
                kernel.Managers.KIZManager.SaveUnMarkingRejectDocument(document, null);

                Assert.True(kiz.IsHide);
                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, Send(kernel, document)?.State);
                Assert.Equal("rejected", (string)hosts.GismSign(kiz.SignNum).Attribute("state"));
            }
        }
    }
}
