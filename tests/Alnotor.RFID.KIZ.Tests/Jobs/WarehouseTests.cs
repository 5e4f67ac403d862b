/*
 * Tests for the warehouse that do what WarehouseViewModel and its dialogs do, directly against
 * TestKernel's database and its DatabaseManagerFactory managers. WarehouseStock builds a model
 * template, stocks a remain by size index and count (optionally at a store or with a GTIN), and
 * reads stored values back through Stored. NewRow builds a DressModelDataModel for the template in
 * the first colour and the size at an index. Each test makes its own kernel, so no state is shared
 * between tests.
 */
using System;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 44-49: the warehouse. WarehouseViewModel needs WPF, so the tests do what it does with
    /// the database, the managers and the rows it builds.
    /// </summary>
    public class WarehouseTests
    {
        [Fact]
        public void Job44_StockIsShownByLocationWithoutZeroRowsOrGroupedByModel()
        {
            // The template is stocked as three remains: 2 pieces of size 0 in the warehouse, 1
            // piece of size 1 in the store, and 0 pieces of size 2 in the warehouse.
            var kernel = new TestKernel();
            var db = (Database)kernel.Database;
            var store = new Store { Name = "Магазин на Тверской" };
            db.Stores.Add(store);
            var template = WarehouseStock.Template(kernel, "Шуба 44");
            WarehouseStock.Stock(kernel, template, 0, 2);
            WarehouseStock.Stock(kernel, template, 1, 1, store);
            WarehouseStock.Stock(kernel, template, 2, 0);

            // WarehouseItems: the location "Склад", then the rows with stock, one row per remain.
            var shown = db.Remains.Where(db.Filter).ToList();
            // Both warehouse remains pass db.Filter, but the zero remain gets no row. The one row
            // left has 2 pieces and names the warehouse "Склад" because its Store is null.
            var warehouse = shown.Where(x => x.Store == null).ToList();
            var rows = warehouse.Where(x => x.MarkedCount != 0 || x.UnmarkedCount != 0)
                .Select(x => new WarehouseItemDataModel(null, new[] { x }, db, m => { }, m => { }, () => { })).ToList();
            var row = Assert.Single(rows);
            Assert.Equal(2, row.TotalCount);
            Assert.Equal("Склад", row.FirstStore);
            Assert.Equal(2, warehouse.Count);

            // Every location, grouped by model: one row for the template's three models.
            var group = Assert.Single(shown.GroupBy(x => x.DressModel, x => x, new WarehouseViewModel.DressModelGroupComparer()));
            Assert.Equal(3, new WarehouseItemDataModel(null, group, db, m => { }, m => { }, () => { }).TotalCount);
        }

        [Fact]
        public void Job45_AddingToStockCreatesTheModelWithItsPriceCodeAndCount()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var template = WarehouseStock.Template(kernel, "Шуба 45");
            var row = NewRow(kernel, template, 0);
            Assert.Equal(HasModelState.No, row.HasModel);
            Assert.True(row.IsNewModel);
            // The row starts with no matching model (HasModel is No and IsNewModel is true) before
            // the count, price and code are filled in.
            row.CountInWarehouse = 3;
            row.Price = 25000;
            row.AdditionalCode = "A-45";

            // WarehouseViewModel.AddDataModels, no store chosen.
            bool created;
            // GetOrCreateModel matches on template, colour, size and painting. It reports created
            // because size 0 has no model yet. The row's values are copied onto the model before
            // AddToRemains, which passes no store and no KIZ, so the 3 pieces are stored as
            // unmarked.
            var model = db.DatabaseManagerFactory.DressModelManager.GetOrCreateModel(row.DressModelTemplate, row.Color, row.Size, row.Painted, out created);
            model.Price = row.Price;
            model.AdditionalCode = row.AdditionalCode;
            model.DiscountPrice = row.DiscountPrice;
            model.FullName = row.ModelFullName;
            db.DatabaseManagerFactory.RemainsManager.AddToRemains(model, row.CountInWarehouse, null, null);
            db.SaveChanges();

            Assert.True(created);
            Assert.Null(model.GTIN);
            Assert.Equal(3, WarehouseStock.Stored(kernel, c => c.Remains.Single(x => x.DressModel.ID == model.ID).UnmarkedCount));
            Assert.Equal("A-45", WarehouseStock.Stored(kernel, c => c.DressModels.Single(x => x.ID == model.ID).AdditionalCode));
            // The next row in the same size and colour finds the model, with its price.
            var again = NewRow(kernel, template, 0);
            Assert.Equal(HasModelState.YesWithoutGTIN, again.HasModel);
            Assert.Equal(25000, again.Price);
        }

        [Fact]
        public void Job45_ANewModelNamedAsAnotherIsNotIdentical()
        {
            var kernel = new TestKernel();
            var template = WarehouseStock.Template(kernel, "Шуба 45");
            var other = WarehouseStock.Stock(kernel, template, 0, 1).DressModel;
            // The new row is for size 1, while the stocked model is size 0. NotIdentical stays
            // false until the row takes the other model's FullName.
            var row = NewRow(kernel, template, 1);
            Assert.False(row.NotIdentical);

            row.ModelFullName = other.FullName;

            Assert.True(row.NotIdentical);
        }

        [Fact]
        public void Job45_WithoutALicenceTheFiftyFirstModelIsRefused()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var template = WarehouseStock.Template(kernel, "Шуба 45");
            // Fifty models are accepted without a licence. The 51st Add throws, and the count
            // stays at 50.
            for (var i = 0; i < 50; i++)
                db.DressModels.Add(new DressModel(template, db.Colors.First(), db.Sizes.First(), false));

            // The refusal is a LicenseException after a message box; the message box is WPF.
            Assert.ThrowsAny<Exception>(() => db.DressModels.Add(new DressModel(template, db.Colors.First(), db.Sizes.First(), false)));
            Assert.Equal(50, db.DressModels.Count);
        }

        [Fact]
        public void Job46_OneMorePieceIsAddedToTheModelFoundByItsGtin()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var template = WarehouseStock.Template(kernel, "Шуба 46");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1, gtin: "4600000000015");
            var source = remain.DressModel;

            // GetSpecificModelFromTemplateViewModel.ShowDialog(owner, template, source): size, colour
            // and painting of the source, its GTIN on the row.
            var row = new DressModelDataModel(template, db, null, null);
            // The colour and size are matched by name, and the painting and GTIN are copied from
            // the source model. With a GTIN on the row, HasModel becomes YesWithGTIN.
            row.Init(db.Colors.First(x => x.Name == source.Color.Name), db.Sizes.First(x => x.Name == source.Size.Name), source.Painted, source.GTIN);
            row.IsReadOnlyParams = true;
            row.CountInWarehouse = 1;
            Assert.Equal(HasModelState.YesWithGTIN, row.HasModel);

            // GetModelByGtin returns the source instance itself, and the one stocked piece plus
            // the one added makes 2 unmarked.
            var model = db.DatabaseManagerFactory.DressModelManager.GetModelByGtin(row.Gtin);
            db.DatabaseManagerFactory.RemainsManager.AddToRemains(model, row.CountInWarehouse, null, null);

            Assert.Same(source, model);
            Assert.Equal(2, WarehouseStock.Stored(kernel, c => c.Remains.Single(x => x.ID == remain.ID).UnmarkedCount));
        }

        [Fact]
        public void Job47_TheItemCardSavesPricesAndCodeAsTheyAreEdited()
        {
            var kernel = new TestKernel();
            var template = WarehouseStock.Template(kernel, "Шуба 47");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1);
            // Stored reads the new prices and code back without any SaveChanges here, so the
            // remain row's setters store each edit as it is made.
            var line = new RemainsDataModel(remain, kernel.Database, m => { }, () => { });

            line.Price = 31000;
            line.DiscountPrice = 29000;
            line.AdditionalCode = "B-47";

            var stored = WarehouseStock.Stored(kernel, c => c.DressModels.Single(x => x.ID == remain.DressModel.ID));
            Assert.Equal(31000, stored.Price);
            Assert.Equal(29000, stored.DiscountPrice);
            Assert.Equal("B-47", stored.AdditionalCode);
        }

        [Theory]
        [InlineData(true, "4600000000015", "4600000000015")]
        [InlineData(true, "4600000000016", null)]
        [InlineData(true, "46000000", null)]
        [InlineData(false, "4600000000015", null)]
        public void Job47_TheGtinIsEditedByHandInAdminModeOnlyAndMustBeValid(bool admin, string gtin, string stored)
        {
            var kernel = new TestKernel();
            kernel.Settings.AdminMode = admin;
            var template = WarehouseStock.Template(kernel, "Шуба 47");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1);
            var line = new RemainsDataModel(remain, kernel.Database, m => { }, () => { });

            // In admin mode only "4600000000015" is stored; "4600000000016" and "46000000" leave
            // the GTIN null. Outside admin mode the setter throws NotSupportedException and
            // nothing is stored.
            if (admin)
                line.GTIN = gtin;
            else
                Assert.Throws<NotSupportedException>(() => line.GTIN = gtin);

            Assert.Equal(stored, WarehouseStock.Stored(kernel, c => c.DressModels.Single(x => x.ID == remain.DressModel.ID).GTIN));
        }

        [Fact]
        public void Job48_UndoingAMovementPostsItsOpposite()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var template = WarehouseStock.Template(kernel, "Шуба 48");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1);
            var kiz = WarehouseStock.Kiz(kernel, "RU-430301-AAA0000048");
            // MarkItem marks the one piece with the KIZ and records a movement for that KIZ, which
            // the undo below reads back.
            db.DatabaseManagerFactory.MarkingManager.MarkItem(new MarkingSession(), remain, kiz, MarkingItemProductType.Standard);
            var marking = remain.RemainMovements.Single(x => x.KIZ == kiz);

            // RemainMovementViewModel.UndoMovement
            db.DatabaseManagerFactory.RemainsManager.AddToRemains(marking.DressModel, -marking.Shift, marking.Store, marking.KIZ, true, "Отмены движения(" + marking.Description + ")");

            Assert.Equal(0, remain.MarkedCount);
            Assert.Contains(remain.RemainMovements, x => x.Description == "Отмены движения(Маркировка)" && x.Shift == -1);
        }

        [Fact]
        public void Job48_StockCannotGoBelowZero()
        {
            var kernel = new TestKernel();
            var template = WarehouseStock.Template(kernel, "Шуба 48");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1);

            // With 1 piece in stock, taking 2 away throws a plain Exception with the message
            // below.
            var error = Assert.Throws<Exception>(() => kernel.Database.DatabaseManagerFactory.RemainsManager.AddToRemains(remain.DressModel, -2, null));

            Assert.Equal("Отрицательный остаток невозможен!", error.Message);
        }

        [Fact]
        public void Job49_ADeletedModelIsHiddenFromTheStockUntilRecovered()
        {
            var kernel = new TestKernel();
            var db = (Database)kernel.Database;
            var template = WarehouseStock.Template(kernel, "Шуба 49");
            var remain = WarehouseStock.Stock(kernel, template, 0, 1);
            var manager = db.DatabaseManagerFactory.DressModelManager;

            // The lists are refreshed after the save; they are WPF collection views.
            Record.Exception(() => manager.RemoveDressModel(remain.DressModel));
            Assert.True(WarehouseStock.Stored(kernel, c => c.DressModels.Single(x => x.ID == remain.DressModel.ID).IsHide));
            Assert.False(db.Filter(remain));

            Record.Exception(() => manager.RecoverDressModel(remain.DressModel));
            Assert.True(db.Filter(remain));
        }

        /// <summary>
        /// The row uses the first colour, unpainted, and the size at the given index, so rows with
        /// different indexes refer to different models.
        /// </summary>
        private static DressModelDataModel NewRow(TestKernel kernel, DressModelTemplate template, int size)
        {
            var row = new DressModelDataModel(template, kernel.Database, null, null);
            row.Init(kernel.Database.Colors.First(), kernel.Database.Sizes.ElementAt(size), false);
            return row;
        }
    }
}
