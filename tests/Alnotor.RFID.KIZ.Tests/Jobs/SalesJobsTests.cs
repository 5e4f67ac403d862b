/*
 * These tests cover retail sales and returns on a TradeKernel that each test disposes of through
 * using. Sell and Return save documents through the SalesManager, and the tests then check the
 * per-store registers, document numbering, NDS and the marked stock counts as KIZ are sold,
 * returned or deleted. The exchange tests call StartGism first and mark KIZ with MarkInGism as
 * needed. They then send a document and wait for answers before reading its last exchange state
 * and whether it can still be edited.
 */
using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Retail sales and returns (jobs 59-65), from the sales manager and the exchange service the
    /// sales screens call, doing what their view models and data models do.
    /// </summary>
    public class SalesJobsTests
    {
        /// <summary>
        /// A sale as the sale screen saves it: one position per KIZ at the model's price.
        /// </summary>
        private static SaleDocument Sell(TradeKernel kernel, Store store, params KIZEntity[] kizes)
        {
            var sales = kernel.Managers.SalesManager;
            // Numbers come from GenerateNewDocNum; the first sale on a fresh kernel is "1", and
            // the next number offered is then 2 (Job60).
            var doc = new SaleDocument { DocNumber = sales.GenerateNewDocNum().ToString(), Store = store };
            foreach (var kiz in kizes)
            {
                var price = kiz.Owner.DressModel.Price;
                // NDS is taken from the position's price; a 50000 price gives 10000, as Job60
                // asserts, and two such positions give 20000 in Job63.
                doc.Positions.Add(new SalePosition { Kiz = kiz, Price = price, Nds = sales.GetNDS(price), DocType = sales.DefaultSalePositionDocType });
            }
            sales.SaveSaleDocument(doc, new SalePosition[0]);
            return doc;
        }

        /// <summary>
        /// A return as the return screen saves it: the KIZ read back, whole or damaged.
        /// </summary>
        private static SalesReturnDocument Return(TradeKernel kernel, KIZEntity kiz, bool damaged)
        {
            var sales = kernel.Managers.SalesManager;
            var doc = new SalesReturnDocument { DocNumber = sales.GenerateNewReturnDocNum().ToString() };
            // IsDateRight and IsKizDamaged decide the position type: true and false give
            // WithReturn, true and true give WithReject, and false and true give WithoutReaction.
            doc.Positions.Add(new SalesReturnDocumentPosition { Kiz = kiz, Model = kiz.Owner.DressModel, IsDateRight = true, IsKizDamaged = damaged });
            sales.SaveSaleReturnDocument(doc, new SalesReturnDocumentPosition[0]);
            return doc;
        }

        [Fact]
        public void Job59_RegisterListsSalesByStoreAndDeletingPutsPositionsBack()
        {
            using (var kernel = new TradeKernel())
            {
                var store = kernel.NewStore("Магазин 1");
                var inStore = kernel.Stock(store, 50000, "RU-430301-AAA0000001")[0];
                var inWarehouse = kernel.Stock(null, 60000, "RU-430301-AAA0000002")[0];
                var sale = Sell(kernel, store, inStore);
                // A second sale without a store is kept out of the store's register.
                Sell(kernel, null, inWarehouse);
                var sales = kernel.Managers.SalesManager;

                Assert.Same(sale, sales.GetSaleDocuments(store).Single());
                // Selling takes the KIZ out of its model's marked count, from 1 to 0.
                Assert.Equal(0, inStore.Owner.MarkedCount);

                sales.DeleteSaleDocument(sale);

                Assert.Empty(sales.GetSaleDocuments(store));
                // The register for a null store still holds the warehouse sale after the store's
                // sale is deleted.
                Assert.Single(sales.GetSaleDocuments(null));
                // Deleting the sale brings the count back to 1 and records "Отмена продажи" as the
                // latest stock movement.
                Assert.Equal(1, inStore.Owner.MarkedCount);
                Assert.Equal("Отмена продажи", kernel.Database.RemainMovements.Last().Description);
            }
        }

        [Fact]
        public void Job60_SaleTakesItsPositionsFromStock()
        {
            using (var kernel = new TradeKernel())
            {
                var store = kernel.NewStore("Магазин 1");
                var kizes = kernel.Stock(store, 50000, "RU-430301-AAA0000001", "RU-430301-AAA0000002");

                var doc = Sell(kernel, store, kizes[0]);

                Assert.Equal("1", doc.DocNumber);
                // Two KIZ of one model were stocked and one was sold, so one stays marked.
                Assert.Equal(1, kizes[0].Owner.MarkedCount);
                Assert.Equal(10000m, doc.Positions.Single().Nds);
                Assert.Equal(2, kernel.Managers.SalesManager.GenerateNewDocNum());
            }
        }

        [Fact]
        public void Job61_SentSaleIsAcceptedAndLocked()
        {
            using (var kernel = new TradeKernel())
            {
                // The exchange service must be started before sending, and the KIZ must be marked
                // in GISM for the sale to be accepted; the next test leaves that step out and gets
                // Rejected.
                kernel.StartGism();
                var kizes = kernel.Stock(null, 40000, "RU-430301-AAB0000001");
                kernel.MarkInGism(kizes);
                var doc = Sell(kernel, null, kizes);

                kernel.Exchange.SendDocument(doc);
                kernel.WaitForAnswers(doc);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, doc.LastExchangeDocument.State);
                // Once accepted, the sale can no longer be edited.
                Assert.False(doc.CanEditDocument());
            }
        }

        [Fact]
        public void SaleOfKizNotMarkedInGismIsRejectedAndStaysEditable()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                var doc = Sell(kernel, null, kernel.Stock(null, 40000, "RU-430301-AAC0000001"));

                kernel.Exchange.SendDocument(doc);
                kernel.WaitForAnswers(doc);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Rejected, doc.LastExchangeDocument.State);
                Assert.True(doc.CanEditDocument());
            }
        }

        [Fact]
        public void Job62_TodaysPositionsByStore()
        {
            using (var kernel = new TradeKernel())
            {
                var store = kernel.NewStore("Магазин 1");
                Sell(kernel, store, kernel.Stock(store, 50000, "RU-430301-AAA0000001"));
                Sell(kernel, null, kernel.Stock(null, 60000, "RU-430301-AAA0000002"));
                var sales = kernel.Managers.SalesManager;

                // The store filter keeps only that store's position; with no store both are
                // returned, and a date of yesterday gives none.
                Assert.Equal("RU-430301-AAA0000001", sales.GetTodayPositions(DateTime.Today, store).Single().Kiz.SignNum);
                Assert.Equal(2, sales.GetTodayPositions(DateTime.Today).Count());
                Assert.Empty(sales.GetTodayPositions(DateTime.Today.AddDays(-1)));
            }
        }

        [Fact]
        public void Job63_SummaryGroupsSoldGoodsByModel()
        {
            using (var kernel = new TradeKernel())
            {
                var store = kernel.NewStore("Магазин 1");
                var furs = kernel.Stock(store, 50000, "RU-430301-AAA0000001", "RU-430301-AAA0000002");
                Sell(kernel, store, furs);
                Sell(kernel, store, kernel.Stock(store, 70000, "RU-430301-AAA0000003"));

                // Positions between yesterday and today are grouped by model and wrapped in
                // summary rows.
                var rows = kernel.Managers.SalesManager
                    .GetGroupedByDressModelPositions(DateTime.Today.AddDays(-1), DateTime.Today, store)
                    .Select(x => new SummaryItemDataModel(x)).ToList();

                // Both KIZ at 50000 belong to model "Шуба 50000", giving a count of 2, a sum of
                // 100000 and NDS of 2 × 10000 = 20000; the 70000 sale forms the second row.
                var row = rows.Single(x => x.ModelName == "Шуба 50000");
                Assert.Equal(2, rows.Count);
                Assert.Equal(2, row.Count);
                Assert.Equal(100000m, row.Sum);
                Assert.Equal(20000m, row.SumNds);
            }
        }

        [Fact]
        public void Job64_ReturnOfWholeKizComesBackToStockAndIsSent()
        {
            using (var kernel = new TradeKernel())
            {
                kernel.StartGism();
                var kiz = kernel.Stock(null, 40000, "RU-430301-AAD0000001")[0];
                kernel.MarkInGism(kiz);
                var sale = Sell(kernel, null, kiz);
                kernel.Exchange.SendDocument(sale);
                kernel.WaitForAnswers(sale);

                var doc = Return(kernel, kiz, damaged: false);
                var position = doc.Positions.Single();
                Assert.Equal(SalesReturnDocumentPositionType.WithReturn, position.Type);
                // CreateChildrenDocs for a position returned with its KIZ: the return of signs.
                var returnSigns = new ReturnSigns { DocNumber = doc.DocNumber, ReturnDate = doc.ReturnDateTime, Parent = doc };
                returnSigns.Positions.Add(position);
                kernel.Database.ReturnSigns.Add(returnSigns);
                kernel.Exchange.CreateAndSendExchangeDocument(returnSigns);
                kernel.WaitForAnswers(returnSigns);

                Assert.Equal(MarkirovkaExchangeDocumentStates.Sucess, returnSigns.LastExchangeDocument.State);
                // The whole KIZ is marked in stock again.
                Assert.Equal(1, kiz.Owner.MarkedCount);
                // After the accepted return of signs, the parent return can no longer be edited.
                Assert.False(doc.CanEditDocument());
            }
        }

        [Theory]
        [InlineData(true, false, SalesReturnDocumentPositionType.WithReturn)]
        [InlineData(true, true, SalesReturnDocumentPositionType.WithReject)]
        [InlineData(false, true, SalesReturnDocumentPositionType.WithoutReaction)]
        public void ReturnedPositionTypeFollowsTheChecks(bool withKiz, bool damaged, SalesReturnDocumentPositionType type)
        {
            // The data model is built without a document; ReturnType comes only from the two flags
            // on Item.
            var position = new SaleReturnPositionDataModel(null) { Item = new SalesReturnDocumentPosition { IsDateRight = withKiz, IsKizDamaged = damaged } };

            Assert.Equal(type, position.ReturnType);
            // Remarking is required for every type except WithReturn.
            Assert.Equal(type != SalesReturnDocumentPositionType.WithReturn, position.RequiredRemarking);
        }

        [Fact]
        public void Job65_ReturnsRegisterByStoreAndDeletingTakesTheUnitAgain()
        {
            using (var kernel = new TradeKernel())
            {
                var kiz = kernel.Stock(null, 40000, "RU-430301-AAE0000001")[0];
                Sell(kernel, null, kiz);
                var doc = Return(kernel, kiz, damaged: false);
                var sales = kernel.Managers.SalesManager;

                Assert.Same(doc, sales.GetSaleReturnDocuments(null).Single());
                // A return of a whole KIZ puts it back in stock, so the count goes from 0 to 1.
                Assert.Equal(1, kiz.Owner.MarkedCount);

                sales.DeleteSaleReturnDocument(doc);

                Assert.Empty(sales.GetSaleReturnDocuments());
                // Deleting that return takes the unit out of stock again.
                Assert.Equal(0, kiz.Owner.MarkedCount);

                // A damaged KIZ did not go back to stock, so deleting its return takes nothing.
                sales.DeleteSaleReturnDocument(Return(kernel, kiz, damaged: true));
                Assert.Equal(0, kiz.Owner.MarkedCount);
            }
        }
    }
}
