/*
 * Each test builds a fresh TestKernel and drives the same managers, services and view models the
 * model screens use. NewTemplate and NewModelInStock build the templates and stocked models that
 * most tests start from. Calls whose last step needs WPF go through EndsInWpf, which expects them
 * to throw, so the data changes made before the throw are checked afterwards. The Excel tests
 * write workbooks into a new folder from TempFile and read them back through the service's own
 * loader. Import tests set the static SheetRow.Database before any SheetRow is built. The terminal
 * tests read back the Products.json written into a folder under AppsManager.BaseFolder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Alnotor.Excel;
using Alnotor.Infrastructure;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Import;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.Warehouse;
using Newtonsoft.Json;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 17-28: model templates, reference lists, Excel import and export, terminal export.
    /// </summary>
    public class ModelsJobsTests
    {
        /// <summary>
        /// A template as the editor saves it (CreateDressModelTemplateViewModel.Save): Россия, the
        /// unknown manufacturer and brand, a declaration, the full name generated.
        /// </summary>
        private static DressModelTemplate NewTemplate(TestKernel kernel, string modelName, string fur = "Норка")
        {
            // The declaration is looked up by name first, so repeated calls on one kernel share a
            // single declaration instead of adding duplicates; the demo-limit test calls this up
            // to 26 times.
            var db = kernel.Database;
            var declaration = db.Declarations.FirstOrDefault(x => x.Name == "ЕАЭС N RU Д-RU.АД07.В.00001/20");
            if (declaration == null)
            {
                declaration = new Declaration("ЕАЭС N RU Д-RU.АД07.В.00001/20", NumberType.EAC, new DateTime(2020, 1, 15), false);
                db.Declarations.Add(declaration);
            }

            var template = new DressModelTemplate
            {
                ModelName = modelName,
                LabelName = db.LabelNames.First(x => x.Name == "Шуба"),
                Country = db.Countries.First(x => x.Name == "Россия"),
                Manufacturer = db.UnknowManufacturer,
                BrandName = db.UnknowBrandName,
                MainFur = db.FurTypes.First(x => x.Name == fur),
                Declaration = declaration,
                Sex = Sex.Female
            };
            // The full name is built from the label, the model name and the main fur, with nulls
            // and false for the other parts. For label "Шуба", model "М-18" and fur "Норка" it
            // gives "Шуба, М-18, Норка", as Job18 asserts.
            template.FullName = DB.Helpers.ModelsHelper.GenerateLongName(template.LabelName, template.ModelName, template.MainFur, null, null, false);
            db.DressModelTemplates.Add(template);
            // The template is saved before it is returned, so callers get a stored entity. Any
            // refusal on save, such as the demo limit in Job18, comes out of this call.
            db.SaveChanges();
            return template;
        }

        /// <summary>
        /// A model of the template in stock, as "add to stock" makes it.
        /// </summary>
        private static DressModel NewModelInStock(TestKernel kernel, DressModelTemplate template, int count, string gtin = null)
        {
            var db = kernel.Database;
            bool created;
            // Every model made here is colour "Чёрный" and size "46"; Job24 relies on that to see
            // the black colour flagged for size 46. The created flag is not used.
            var model = kernel.Managers.DressModelManager.GetOrCreateModel(template, db.Colors.First(x => x.Name == "Чёрный"), db.Sizes.First(x => x.Name == "46"), false, out created);
            // The GTIN is set after the model exists; leaving it null keeps the model without a
            // GTIN. The export tests split models on exactly that: Job26 takes those without a
            // GTIN and Job27 those with one.
            model.GTIN = gtin;
            // The count goes into the model's Remains entry, and the export tests reach models
            // only through db.Remains, so a model that skipped this step would not be exported.
            kernel.Managers.RemainsManager.AddToRemains(model, count, null);
            return model;
        }

        /// <summary>
        /// Runs a call whose last step is WPF's (a list view, a message box): it fails here only
        /// for want of WPF.
        /// </summary>
        private static void EndsInWpf(Action action)
        {
            // ThrowsAny accepts any exception type, so the message check is what keeps an
            // unrelated failure from passing as the expected WPF one.
            var error = Assert.ThrowsAny<Exception>(action);
            Assert.Contains("Presentation", error.Message);
        }

        private static string TempFile(string name)
        {
            // Each call gets its own GUID-named folder, so tests that use the same file name do
            // not collide. Only the folder is created, which is why the missing-file import case
            // finds no file.
            var dir = Path.Combine(TestApp.DataFolder, "files", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        #region 17-24 Templates and reference lists

        [Fact]
        public void Job17_ReferenceBookDeletesAndRecoversATemplate()
        {
            var kernel = new TestKernel();
            var template = NewTemplate(kernel, "М-17");
            // The row is built before the removal, yet its CanDelete and CanRecover follow the
            // later change to IsHide, as the asserts below show.
            var row = new DressModelTemplateDataModel(template, null, null, null, null);
            var manager = kernel.Managers.DressModelTemplateManager;

            // The manager ends by refreshing the WPF list view of the templates.
            EndsInWpf(() => manager.RemoveTemplate(template));
            // The hide flag is already set on the template even though the manager's call ended in
            // the WPF failure.
            Assert.True(template.IsHide);
            Assert.False(row.CanDelete);
            Assert.True(row.CanRecover);

            EndsInWpf(() => manager.RecoverTemplate(template));
            Assert.False(template.IsHide);
            Assert.True(row.CanDelete);
        }

        [Fact]
        public void Job18_ADeletedTemplateOfTheSameModelIsFoundForRecovery()
        {
            var kernel = new TestKernel();
            var template = NewTemplate(kernel, "М-18");
            Assert.Equal("Шуба, М-18, Норка", template.FullName);
            template.IsHide = true;
            kernel.Database.SaveChanges();

            // CreateDressModelTemplateViewModel.TryRecover: the same name, brand, label and fur.
            var found = ModelsHelper.SearchDressModelTemplate(kernel.Database, "м-18", template.BrandName.Name, "Шуба", "Норка");
            Assert.Same(template, found);
            Assert.True(found.IsHide);
            Assert.Null(ModelsHelper.SearchDressModelTemplate(kernel.Database, "М-18", template.BrandName.Name, "Шуба", "Лисица"));
        }

        [Fact]
        public void Job19_ACopyIsANewTemplateAndAnEditReachesTheModels()
        {
            var kernel = new TestKernel();
            var template = NewTemplate(kernel, "М-19");
            var model = NewModelInStock(kernel, template, 1);

            // The clone starts with no model instances (asserted below), so the existing model
            // stays with the original template.
            var copy = (DressModelTemplate)template.Clone();
            kernel.Database.DressModelTemplates.Add(copy);
            template.ModelName = "М-19А";
            // Renaming the template does not by itself change its models; each instance is updated
            // explicitly, as the editor does.
            foreach (var instance in template.DressModelInstants)
                instance.UpdateFromDressModelTemplate(template);
            kernel.Database.SaveChanges();

            Assert.NotEqual(0, copy.ID);
            Assert.Equal("М-19", copy.ModelName);
            Assert.Empty(copy.DressModelInstants);
            Assert.Equal("М-19А", model.ModelName);
            // The only model has no GTIN, so the state is YesWithoutGTIN rather than YesWithGTIN.
            Assert.Equal(HasModelState.YesWithoutGTIN, HasModelStateHelper.HasModelWithGTIN(template));
        }

        [Fact]
        public void Job19_ATemplateWithAGtinModelIsLockedForAllButTheAdministrator()
        {
            var kernel = new TestKernel();
            var template = NewTemplate(kernel, "М-19Б");
            NewModelInStock(kernel, template, 1, "4600000000011");
            var row = new DressModelTemplateDataModel(template, null, null, null, null);

            // CreateDressModelTemplateViewModel.Save refuses the edit and locks the template.
            Assert.Equal(HasModelState.YesWithGTIN, HasModelStateHelper.HasModelWithGTIN(template));
            // The lock that the editor's refused Save would set is set here by hand.
            template.IsLocked = true;
            kernel.Database.SaveChanges();

            Assert.Equal(1, row.DressModelsWithGtin);
            Assert.False(row.CanEdit);
            // CanEdit reads the admin setting when it is asked, so switching it on after the row
            // exists changes the answer.
            kernel.Settings.AdminMode = true;
            Assert.True(row.CanEdit);
        }

        [Fact]
        public void Job18_TheDemoLimitRefusesTheTwentySixthTemplate()
        {
            var kernel = new TestKernel();
            // The loop starts from the current count because the kernel may already hold
            // templates; with 3 already present it adds 22, bringing the total to 25.
            for (int i = kernel.Database.DressModelTemplates.Count; i < 25; i++)
                NewTemplate(kernel, "Д-" + i);

            // The refusal shows its message through WPF first.
            EndsInWpf(() => NewTemplate(kernel, "Д-26"));
            // The count stays at 25, so the refused template was not kept.
            Assert.Equal(25, kernel.Database.DressModelTemplates.Count);
            Assert.DoesNotContain(kernel.Database.DressModelTemplates, x => x.ModelName == "Д-26");
        }

        [Theory]
        [InlineData("ЕАЭС N RU Д-RU.АД07.В.00001/20", NumberType.EAC)]
        [InlineData("", NumberType.EAC)]
        [InlineData("РОСС RU.АД07.Н00001", NumberType.RU)]
        [InlineData("ТС RU С-RU.АД07.В.00001", NumberType.TC)]
        [InlineData("ТС № RU Д-RU.АД07.В.00001", NumberType.TCNo)]
        [InlineData("№ ТС RU Д-RU.АД07.В.00001", NumberType.TCNo)]
        public void Job20_TheNumberTypeOfADeclarationIsTakenFromItsNumber(string number, NumberType type)
        {
            // The type is worked out from the number text alone. An empty number gives EAC, and
            // both orders of "ТС" and "№" give TCNo.
            Assert.Equal(type, DeclarationService.DetermineTypeAtName(number));
        }

        [Fact]
        public void Job21_ANewFurTypeGivesItsTnvedToTheGs1Export()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;

            // CreateDressModelTemplateViewModel.NewFurType with what AddFurTypeViewModel.Create gives.
            var fur = new FurType("Рысь", db.TNVEDes.First(x => x.Number == "4303101080"));
            // Contains is false before the add, while IndexOf below finds the stored fur from a
            // new instance with the same name and TNVED, so equality is by value and not by
            // reference.
            Assert.False(db.FurTypes.Contains(fur));
            db.FurTypes.Add(fur);
            db.SaveChanges();
            // Entered again under the same name, it is the stored one.
            Assert.Same(fur, db.FurTypes.ElementAt(db.FurTypes.IndexOf(new FurType("Рысь", fur.TNVED))));

            var model = NewModelInStock(kernel, NewTemplate(kernel, "М-21", "Рысь"), 1);
            var service = kernel.Get<IGS1ExcelService>();
            // GetDataTableFromTemplate(-1) gives the template's columns; the new row is never
            // added to the table, only filled by ref. DressModelToDataRow returns true when it
            // fills the row.
            var row = service.GetDataTableFromTemplate(-1).NewRow();
            Assert.True(service.DressModelToDataRow(model, ref row, DateTime.Today));
            Assert.Equal("Рысь", row["Вид меха"]);
            // The TNVED column receives the code's GS1Value, not its Number.
            Assert.Equal(fur.TNVED.GS1Value, row["Код ТН ВЭД"]);
        }

        [Fact]
        public void Job22_ANewManufacturerIsKeptUnderItsCountryWithTheUnknownBrand()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var country = db.Countries.First(x => x.Name == "Италия");

            // CreateDressModelTemplateViewModel.NewManufacturer with what ManufacturerEditViewModel gives.
            var manufacturer = new Manufacturer { Name = "Pellicce Srl", AddressRegistered = "Милан" };
            // The unknown brand is attached so that the new manufacturer has a brand from the
            // start.
            manufacturer.BrandNames.Add(db.UnknowBrandName);
            // The manufacturer is added only through its country, yet after saving it shows up in
            // db.Manufacturers with an ID.
            country.Manufacturers.Add(manufacturer);
            db.SaveChanges();

            Assert.NotEqual(0, manufacturer.ID);
            Assert.Contains(manufacturer, db.Manufacturers);
            Assert.Contains(db.UnknowBrandName, manufacturer.BrandNames);
        }

        [Fact]
        public void Job23_NewBrandAndLabelNamesArePickedUpByName()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            // SheetRow looks up reference data through this static database. It must be set before
            // a SheetRow is built, and it stays set for later tests in the same process.
            SheetRow.Database = db;

            // CreateDressModelTemplateViewModel.NewBrandName and NewLabelName with what
            // AddNewEntityViewModel.CreateNew gives.
            var brand = new BrandName { Name = "Снежная королева" };
            db.UnknowManufacturer.BrandNames.Add(brand);
            var label = new LabelName { Name = "Манто" };
            db.LabelNames.Add(label);
            db.SaveChanges();

            var service = kernel.Get<IGS1ExcelService>();
            var lines = service.LoadDataTableFromFile(NewImportFile(service, "М-23"));
            // The value is overwritten in lower case; the same-cased "Манто" label is still
            // returned, so label names are matched regardless of case. The brand in the file
            // matches the brand added under the unknown manufacturer.
            lines.Rows[0]["Полное наименование"] = "манто";
            // No fur dictionary is passed; the brand and label lookups do not need one.
            var rowSheet = new SheetRow(lines.Rows[0], null);
            Assert.Same(brand, rowSheet.BrandName);
            Assert.Same(label, rowSheet.LabelName);
        }

        /// <summary>
        /// The colour picker's window: runs OnShow while "shown".
        /// </summary>
        private class ColorDialog : IGetColor
        {
            /// <summary>
            /// The test sets this before ShowDialog; it receives the view model taken from
            /// DataContext.
            /// </summary>
            public Action<GetColorViewModel> OnShow;

            public object DataContext { get; set; }

            public bool? DialogResult { get; set; }

            public event EventHandler Closed;

            public bool? ShowDialog(object owner)
            {
                // The cast relies on the view model having set itself as DataContext before
                // calling ShowDialog. The result is whatever DialogResult holds after OnShow has
                // run.
                OnShow((GetColorViewModel)DataContext);
                return DialogResult;
            }

            public void Close()
            {
                // Closing only raises Closed; no window exists.
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void Job24_ColoursOfAModelWithAGtinAreProtected()
        {
            var kernel = new TestKernel();
            var db = kernel.Database;
            var template = NewTemplate(kernel, "М-24");
            NewModelInStock(kernel, template, 1, "4600000000011");
            var view = new ColorDialog();
            // Records each colour's HasModel state as the dialog shows it, keyed by colour name.
            var flags = new Dictionary<string, HasModelState>();
            view.OnShow = dialog =>
            {
                foreach (var color in dialog.Colors)
                    flags[color.Item.Name] = color.HasModel;
                var white = dialog.Colors.Single(x => x.Item.Name == "Белый");
                // Selecting "Белый" through its command is what makes ShowDialog return that
                // colour.
                white.SelectCommand.Execute(white.Item);
            };

            // The flags are computed for this template and size 46; the stocked black, size-46
            // model with a GTIN is what makes "Чёрный" YesWithGTIN.
            var chosen = new GetColorViewModel(view, db).ShowDialog(template, db.Sizes.First(x => x.Name == "46"), null);

            Assert.Equal(HasModelState.YesWithGTIN, flags["Чёрный"]);
            Assert.Equal(HasModelState.No, flags["Белый"]);
            Assert.Equal("Белый", chosen.Name);
        }

        #endregion

        #region 25-26 Excel

        /// <summary>
        /// The export screen's path without its dialog: the file is given, the template is the
        /// service's (ExportToExcelFileService.LoadTempalte).
        /// </summary>
        private class ExportToGivenFile : ExportToExcelFileService
        {
            public ExportToGivenFile(string fileName)
            {
                // Setting FileName up front lets the export run without its save dialog.
                FileName = fileName;
            }

            protected override bool OnInitializing()
            {
                // The template comes from the service's parameterless overload, the same table
                // that NewImportFile fills.
                Template = GS1_ExcelService.GetDataTableFromTemplate();
                return true;
            }
        }

        /// <summary>
        /// A workbook of the GS1 template with one model row, as a user fills it.
        /// </summary>
        private static string NewImportFile(IGS1ExcelService service, string modelName, string country = "<643> РОССИЯ")
        {
            // Columns are filled by name, so the row holds the same values wherever the template
            // places those columns.
            var sheet = service.GetDataTableFromTemplate();
            var row = sheet.NewRow();
            row["GTIN"] = "4600000000028";
            row["Наименование"] = "Шуба " + modelName + " норковая";
            row["Полное наименование"] = "Шуба";
            row["Бренд"] = "Снежная королева";
            row["Производитель"] = "ООО Меха";
            row["Страна производства"] = country;
            row["Размер"] = "48";
            row["Вид меха"] = "Норка";
            row["Код ТН ВЭД"] = "4303101010";
            row["Окрашенный"] = "НЕТ";
            row["Модель"] = modelName;
            row["Цвет"] = "Чёрный";
            row["Пол"] = "<1200000002> ЖЕНСКИЙ";
            row["Номер документа о соответствии"] = "ЕАЭС N RU Д-RU.АД07.В.00002/21";
            sheet.Rows.Add(row);
            var file = TempFile("Модели.xlsx");
            // The file is written as a workbook holding only this sheet, which is what
            // LoadDataTableFromFile reads back.
            ExcelFile.SaveWorkbook(file, new List<DataTable> { sheet });
            return file;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job25_ImportCreatesTheTemplateAndTheModelWithItsStock(bool f08_0201)
        {
            // Runs once with the f08_0201 switch off and once with it on; both must give the same
            // template, model and stock.
            var kernel = new TestKernel(f08_0201: f08_0201);
            var db = kernel.Database;
            SheetRow.Database = db;
            var service = kernel.Get<IGS1ExcelService>();
            var file = NewImportFile(service, "М-25");

            // ImportDressModelsViewModel: the rows with the status and stock columns in front,
            // the stock edited to 3, then a new row made into a template, a model and its stock.
            var lines = service.LoadDataTableFromFile(file, new[] { "Статус", "Остатки" });
            var line = Assert.Single(lines.Rows.Cast<DataRow>());
            line[1] = 3;
            // The fur dictionary is built from every loaded row, here just the one.
            var rowSheet = new SheetRow(line, SheetRow.GenerateFurDictionary(lines.Rows));
            // Check returns the row's errors; an empty result means the row can be imported.
            Assert.Empty(rowSheet.Check());
            // No matching template exists yet, so the row becomes a new template.
            Assert.Null(ModelsHelper.SearchDressModelTemplate(db, rowSheet));
            var template = rowSheet.GetDressModelTemplate();
            db.DressModelTemplates.Add(template);
            bool created;
            // No model without a GTIN exists for this template, colour and size, so one is
            // created. The GTIN is set only afterwards, below.
            var model = kernel.Managers.DressModelManager.GetWithoutGtinOrCreateModel(template, rowSheet.Color, rowSheet.Size, rowSheet.Painted, out created);
            Assert.True(created);
            int ost;
            // OST is text; if it does not parse, the stock stays 0. Here it is "3".
            int.TryParse(rowSheet.OST, out ost);
            kernel.Managers.RemainsManager.AddToRemains(model, ost, null, null, false, "");
            model.GTIN = rowSheet.GTIN_13;
            model.FullName = rowSheet.FullName;
            db.SaveChanges();

            Assert.Same(template, ModelsHelper.SearchDressModelTemplate(db, "М-25", "Снежная королева", "Шуба", "Норка"));
            Assert.Equal("ООО Меха", template.Manufacturer.Name);
            Assert.Equal("4303101010", template.MainFur.TNVED.Number);
            Assert.Equal(Sex.Female, template.Sex);
            Assert.Equal("ЕАЭС N RU Д-RU.АД07.В.00002/21", template.Declaration.Name);
            Assert.Equal("Шуба М-25 норковая", model.FullName);
            Assert.Equal("48", model.Size.Name);
            // The 3 entered in the stock column becomes the unmarked count of the model's single
            // Remains entry.
            Assert.Equal(3, db.Remains.Single(r => r.DressModel == model).UnmarkedCount);
            Assert.Same(model, kernel.Managers.DressModelManager.GetModelByGtin("4600000000028"));
        }

        [Theory]
        [InlineData("Модели.xlsx", "Файл для импорта не существует.")]
        [InlineData("Лист.xlsx", "Таблица 'Данные' не найдена")]
        public void Job25_ImportRefusesAMissingFileOrSheet(string name, string message)
        {
            var kernel = new TestKernel();
            var file = TempFile(name);
            // For "Лист.xlsx" a workbook is written whose only sheet has another name, so the file
            // exists but the sheet does not. "Модели.xlsx" is never written, so that file is
            // missing.
            if (name == "Лист.xlsx")
                ExcelFile.SaveWorkbook(file, new List<DataTable> { new DataTable("Лист1") { Columns = { "A" } } });

            var error = Assert.Throws<CriticalExcelServiceException>(() => kernel.Get<IGS1ExcelService>().LoadDataTableFromFile(file));
            Assert.Equal(message, error.Message);
        }

        [Theory]
        [InlineData("", "<643> РОССИЯ", "Не указана модель")]
        [InlineData("М-1", "<999> АТЛАНТИДА", "Страна «<999> АТЛАНТИДА» не найдена в справочнике")]
        public void Job25_ImportReportsTheRowsItCannotTake(string modelName, string country, string message)
        {
            var kernel = new TestKernel();
            SheetRow.Database = kernel.Database;
            var service = kernel.Get<IGS1ExcelService>();
            var file = NewImportFile(service, modelName, country);

            string errors;
            // SilentImport reports row failures in the errors string rather than throwing; nothing
            // is passed for the second argument.
            service.SilentImport(file, null, out errors);

            Assert.Contains("Ошибка при импорте 1 строки", errors);
            Assert.Contains(message, errors);
            // The failing row leaves no model behind.
            Assert.Empty(kernel.Database.DressModels);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job26_ExportWritesTheStockModelsWithoutGtinIntoTheGs1Template(bool f08_0201)
        {
            var kernel = new TestKernel(f08_0201: f08_0201);
            var template = NewTemplate(kernel, "М-26");
            var model = NewModelInStock(kernel, template, 2);
            // A second stocked model with a GTIN, which the filter below must leave out.
            NewModelInStock(kernel, NewTemplate(kernel, "С-GTIN"), 1, "4600000000011");
            var service = kernel.Get<IGS1ExcelService>();

            // ExportDressModelsViewModel: the template's columns, a row for every stock model
            // without a GTIN, then the export to the chosen file.
            var lines = service.GetDataTableFromTemplate(-1);
            // A fixed future date, checked after the round trip in its short-date form.
            var publication = new DateTime(2030, 12, 31);
            // Only remains of visible models without a GTIN pass, so of the two stocked models
            // only "М-26" is written.
            foreach (var dressModel in kernel.Database.Remains.Where(r => !r.DressModel.IsHide).Select(r => r.DressModel).Where(m => string.IsNullOrEmpty(m.GTIN)))
            {
                var row = lines.NewRow();
                Assert.True(service.DressModelWithGtinToDataRow(dressModel, ref row, publication));
                lines.Rows.Add(row);
            }
            var file = TempFile("ВыгрузкаGS1.xlsx");
            // Export writes Source to the given file, which is then reloaded through the same
            // loader as an import.
            Assert.True(new ExportToGivenFile(file) { GS1_ExcelService = service, Source = lines }.Export());

            var rows = service.LoadDataTableFromFile(file).Rows.Cast<DataRow>().ToList();
            var exported = Assert.Single(rows);
            // The identifier column holds "AlnotorID=" followed by the model's database ID.
            Assert.Equal("AlnotorID=" + model.ID, exported["Идентификатор в информационной системе"]);
            Assert.Equal(publication.ToShortDateString(), exported["Дата публикации"]);
            Assert.Equal("М-26", exported["Модель"]);
            Assert.Equal(kernel.Database.FurTypes.First(x => x.Name == "Норка").TNVED.GS1Value, exported["Код ТН ВЭД"]);
        }

        #endregion

        #region 27 Terminal

        [Fact]
        public void Job27_ExportToTheTerminalUploadsTheModelsWithAGtin()
        {
            var kernel = new TestKernel();
            var model = NewModelInStock(kernel, NewTemplate(kernel, "М-27"), 1, "4600000000011");
            NewModelInStock(kernel, NewTemplate(kernel, "Без GTIN"), 1);
            // The folder name serves as the terminal's database id; the export writes into this
            // folder.
            var terminal = Path.Combine(AppsManager.BaseFolder, "ТСД-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(terminal);

            // ExportDressModelsViewModel with "Экспорт в ТСД": the models with a GTIN in the
            // former template, their full names in the name column.
            var service = new GS1ExcelService(kernel.Database);
            var lines = service.GetDataTableFromTemplate(-1);
            // Here the filter keeps models that have a GTIN, so only "М-27" is uploaded.
            foreach (var dressModel in kernel.Database.Remains.Select(r => r.DressModel).Where(m => !string.IsNullOrEmpty(m.GTIN)))
            {
                var row = lines.NewRow();
                Assert.True(service.DressModelWithGtinToDataRow(dressModel, ref row, DateTime.Now));
                // Column 5 is overwritten with the corrected full name, which the terminal product
                // then shows as its name.
                row[5] = dressModel.CorrectFullName;
                lines.Rows.Add(row);
            }
            var export = new ExportToMobileSmartsService { DbId = Path.GetFileName(terminal), Source = lines, IsTSDExport = true };
            Assert.True(export.Export());

            // One product per exported row; its Id and its single packing barcode are both the
            // model's GTIN.
            var products = JsonConvert.DeserializeObject<ProductCollection>(File.ReadAllText(Path.Combine(terminal, "Products.json")));
            var product = Assert.Single(products);
            Assert.Equal("4600000000011", product.Id);
            Assert.Equal(model.CorrectFullName, product.Name);
            Assert.Equal("4600000000011", Assert.Single(product.Packings).Barcode);
        }

        [Theory]
        [InlineData("")]
        [InlineData("Нет такой базы")]
        public void Job27_ExportToTheTerminalNeedsAKnownDatabase(string dbId)
        {
            var kernel = new TestKernel();
            var lines = kernel.Get<IGS1ExcelService>().GetDataTableFromTemplate(-1);

            // An empty or unknown database id makes Export return false instead of throwing.
            Assert.False(new ExportToMobileSmartsService { DbId = dbId, Source = lines }.Export());
        }

        #endregion
    }
}
