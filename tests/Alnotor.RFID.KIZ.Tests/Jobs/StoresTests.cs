/*
 * Tests for stores and for moving stock between the warehouse and a store, on a TestKernel held in
 * a field. xUnit builds a new class instance for each test, so each test gets its own kernel. The
 * Stock helper adds a model and, for each sign number, a KIZ that RemainsManager puts in the
 * remains of the given store. Tests then act through StoreManager and check the remains,
 * KIZManager.KIZListForSale for a store or for the warehouse (null), and
 * StoreManager.GetDocuments.
 */
using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Stores;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;
using Alnotor.RFID.KIZ.WPF.ViewModel.Store;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 76-77: stores, and moving goods between the warehouse and the stores.
    /// </summary>
    public class StoresTests
    {
        private readonly TestKernel _kernel = new TestKernel();

        private IDatabaseManagerFactory Managers => _kernel.Managers;

        /// <summary>
        /// A model with marked KIZ in stock at the store (null: the warehouse).
        /// </summary>
        private KIZEntity[] Stock(Store store, params string[] signNums)
        {
            // Each call adds a new DressModel, so the KIZ of one call share one model, while
            // separate calls make separate models.
            var model = new DressModel { ModelName = "Шуба", FullName = "Шуба норковая", GTIN = "4600000000015" };
            _kernel.Database.DressModels.Add(model);
            return signNums.Select(n =>
            {
                var kiz = new KIZEntity { SignNum = n };
                _kernel.Database.KIZEntities.Add(kiz);
                // Each KIZ adds one piece to the model's remain at the store. Job77 sees two KIZ
                // of one call counted together as MarkedCount 2.
                Managers.RemainsManager.AddToRemains(model, 1, store, kiz);
                return kiz;
            }).ToArray();
        }

        /// <summary>
        /// A store is added and edited as its dialog saves it, listed (StoreListViewModel) and
        /// deleted: its stock goes back to the warehouse.
        /// </summary>
        [Fact]
        public void Job76_StoreIsAddedEditedAndDeletedWithItsStockBackToTheWarehouse()
        {
            var store = new Store { Name = "Магазин", Address = "Тверская, 1" };
            _kernel.Database.Stores.Add(store);
            _kernel.Database.SaveChanges();
            store.Name = "Магазин на Тверской";
            _kernel.Database.SaveChanges();
            // The list is built after the rename and shows the saved name. The same list object is
            // empty after DeleteStore, so it follows the database rather than a copy taken at
            // construction.
            var list = new StoreListViewModel(new StoreListView(), Managers);
            Assert.Equal("Магазин на Тверской", list.Stores.Single().Name);
            var kiz = Stock(store, "RU-430301-STR0000001").Single();

            // Deleting the store moves its stock to the warehouse: the remain's Store becomes
            // null, the piece stays marked, and the KIZ appears in the warehouse's for-sale list.
            // The cast to Store picks the overload that takes a store.
            Managers.StoreManager.DeleteStore(store);

            Assert.Empty(list.Stores);
            Assert.Null(kiz.Owner.Store);
            Assert.Equal(1, kiz.Owner.MarkedCount);
            Assert.Contains(kiz, Managers.KIZManager.KIZListForSale((Store)null));
        }

        /// <summary>
        /// A movement saved as AddStoreMovementViewModel saves it: each KIZ moves to the target
        /// store, and the movement list of either store shows it.
        /// </summary>
        [Fact]
        public void Job77_MovementMovesEachKizToTheTargetStore()
        {
            var store = new Store { Name = "Магазин" };
            _kernel.Database.Stores.Add(store);
            var kizes = Stock(null, "RU-430301-STR0000002", "RU-430301-STR0000003");
            // A null SourceStore stands for the warehouse, as it does in Stock.
            var document = new StoreMovementDocument { SourceStore = null, DistanceStore = store };

            foreach (var kiz in kizes)
            {
                document.MovementPositions.Add(new StoreMovementPosition { MovementDocument = document, KIZEntity = kiz });
                // Each position records the KIZ in the document, and MoveToStore moves the stock
                // itself. The document is only saved after the loop.
                Managers.StoreManager.MoveToStore(kiz, store);
            }
            _kernel.Database.StoreMovementDocuments.Add(document);
            _kernel.Database.SaveChanges();

            // Both KIZ end up in one remain at the store, with MarkedCount 2. The warehouse remain
            // is kept but drops to 0 marked, and the warehouse has nothing left for sale.
            Assert.All(kizes, k => Assert.Same(store, k.Owner.Store));
            Assert.Equal(2, kizes[0].Owner.MarkedCount);
            Assert.Equal(0, _kernel.Database.Remains.Single(r => r.Store == null).MarkedCount);
            Assert.Equal(kizes, Managers.KIZManager.KIZListForSale(store));
            Assert.Empty(Managers.KIZManager.KIZListForSale((Store)null));
            // The same movement is found both for its target store and for a null store.
            Assert.Same(document, Managers.StoreManager.GetDocuments(DateTime.Today, DateTime.Today, store).Single());
            Assert.Same(document, Managers.StoreManager.GetDocuments(DateTime.Today, DateTime.Today, null).Single());
        }

        /// <summary>
        /// The movement list shows a store's movements of the chosen period only.
        /// </summary>
        [Theory]
        [InlineData(-1, 0, false, true)]
        [InlineData(1, 2, false, false)]
        [InlineData(-2, -1, false, false)]
        [InlineData(0, 0, true, false)]
        public void Job77_MovementListShowsTheStoreAndPeriod(int fromDays, int toDays, bool otherStore, bool listed)
        {
            var store = new Store { Name = "Магазин" };
            var other = new Store { Name = "Другой магазин" };
            _kernel.Database.Stores.Add(store);
            _kernel.Database.Stores.Add(other);
            _kernel.Database.StoreMovementDocuments.Add(new StoreMovementDocument { DistanceStore = store });
            _kernel.Database.SaveChanges();

            // With the document added today, only the period from yesterday to today lists it.
            // Periods wholly after or before today find nothing, and so does asking for the other
            // store on today's date.
            var found = Managers.StoreManager.GetDocuments(DateTime.Today.AddDays(fromDays), DateTime.Today.AddDays(toDays), otherStore ? other : store);

            Assert.Equal(listed, found.Any());
        }

        /// <summary>
        /// A minimal view for StoreListViewModel that only carries the DataContext.
        /// </summary>
        private class StoreListView : IStoreList
        {
            public object DataContext { get; set; }
        }
    }
}
