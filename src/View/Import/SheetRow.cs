/*
 * One row of a GS1 catalogue sheet being imported: the cell texts read by the column positions in
 * Common, and the directory entries they stand for. Entries are looked up in the database by name
 * (countries, customs codes, sleeve and collar types by their GS1 value); an entry the database
 * does not have yet is made here and saved with the template or model that uses it. A country
 * must already be known. Check lists what is missing, keyed by the sheet's column names.
 */
namespace Alnotor.RFID.KIZ.WPF.View.Import
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Alnotor.Core;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.ViewModel;

    public class SheetRow
    {
        private static readonly char[] FurSeparators = { '+' };

        private static IDatabase _givenDatabase;

        private readonly DataRow _row;
        private readonly IDictionary<string, string> _furTypes;
        private readonly IDatabase _database;
        private readonly bool _f08_0201;

        /// <summary>
        /// The database the rows look their entries up in: the program's, from the locator, unless
        /// one is given here (where the locator, a WPF resource, is out of reach).
        /// </summary>
        public static IDatabase Database
        {
            get { return _givenDatabase ?? ViewModelLocator.Instance.Database; }
            set { _givenDatabase = value; }
        }

        /// <param name="rowData">The row of the sheet.</param>
        /// <param name="furTypes">Customs code of each fur named as main fur in the sheet (see GenerateFurDictionary).</param>
        public SheetRow(DataRow rowData, IDictionary<string, string> furTypes)
        {
            _row = rowData;
            _furTypes = furTypes ?? new Dictionary<string, string>();
            _database = Database;
            _f08_0201 = ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use;

            OST = Text(Common.COLUMN_OST);
            GTIN_13 = GetGTIN_13(rowData);
            ManufacturerCode = Text(Common.COLUMN_MANUFACTURER_CODE);
            // The sheet holds the full name first (written from CorrectFullName), then the label
            // name; Common numbers them 7 and 8 under the opposite names.
            FullName = Text(Common.COLUMN_DESCRIPTION_FULL);
            LabelNameString = Text(Common.COLUMN_DESCRIPTION);
            BrandNameString = Text(Common.COLUMN_BRAND);
            ManufacturerString = Text(Common.COLUMN_MANUFACTURER);
            CountryString = Text(Common.COLUMN_COUNTRY);
            SizeString = Text(Common.COLUMN_SIZE);
            ModelName = Text(Common.COLUMN_MODEL);
            ColorString = Text(Common.COLUMN_COLOR);
            Painted = string.Equals(Text(Common.COLUMN_PAINTED), Common.BOOL_TRUE, StringComparison.InvariantCultureIgnoreCase);
            Sex = ParseSex(Text(Common.COLUMN_SEX));
            TnvedString = Text(Common.COLUMN_TNVED);

            string[] otherFurNames;
            MainFurString = SplitFurs(rowData, out otherFurNames);

            // The f08_0201 layout has no sleeve and collar columns: their places hold the
            // certificate's other data and date.
            if (!_f08_0201)
            {
                SleeveTypeString = Text(Common.COLUMN_SLEEVE_TYPE);
                CollarTypeString = Text(Common.COLUMN_COLLAR_TYPE);
            }

            BrandName = FindOrNew(_database.Brands, BrandNameString, () => new BrandName { Name = BrandNameString });
            Manufacturer = FindOrNew(_database.Manufacturers, ManufacturerString, () => new Manufacturer { Name = ManufacturerString });
            LabelName = FindOrNew(_database.LabelNames, LabelNameString, () => new LabelName(LabelNameString, false));
            Color = FindOrNew(_database.Colors, ColorString, () => new Color { Name = ColorString });
            Size = FindOrNew(_database.Sizes, SizeString, () => new Size { Name = SizeString, Group = SizeGroup.Other });
            Country = string.IsNullOrEmpty(CountryString)
                ? null
                : _database.Countries.FirstOrDefault(x => Same(x.GS1Value, CountryString) || Same(x.Name, CountryString));
            SleeveType = FindOrNewGs1(_database.SleeveTypes, SleeveTypeString, () => new DB.SleeveType { Name = SleeveTypeString, GS1Value = SleeveTypeString });
            CollarType = FindOrNewGs1(_database.CollarTypes, CollarTypeString, () => new DB.CollarType { Name = CollarTypeString, GS1Value = CollarTypeString });
            MainFur = GetFur(MainFurString, TnvedString);
            OtherFurs = otherFurNames.Select(x => GetFur(x, null)).ToList();
            Declaration = GetDeclaration();
        }

        public string OST { get; private set; }

        public string GTIN_13 { get; private set; }

        public string ManufacturerCode { get; private set; }

        public string FullName { get; private set; }

        public string ModelName { get; private set; }

        public bool Painted { get; private set; }

        public Sex Sex { get; private set; }

        public string LabelNameString { get; private set; }

        public string BrandNameString { get; private set; }

        public string ManufacturerString { get; private set; }

        public string CountryString { get; private set; }

        public string SizeString { get; private set; }

        public string ColorString { get; private set; }

        public string MainFurString { get; private set; }

        public string SleeveTypeString { get; private set; }

        public string CollarTypeString { get; private set; }

        public string TnvedString { get; private set; }

        public LabelName LabelName { get; private set; }

        public BrandName BrandName { get; private set; }

        public Manufacturer Manufacturer { get; private set; }

        /// <summary>
        /// Null when the sheet names a country the database does not know.
        /// </summary>
        public Country Country { get; private set; }

        public Color Color { get; private set; }

        public Size Size { get; private set; }

        public FurType MainFur { get; private set; }

        public List<FurType> OtherFurs { get; private set; }

        public DB.SleeveType SleeveType { get; private set; }

        public DB.CollarType CollarType { get; private set; }

        /// <summary>
        /// Never null: without a number in the sheet it is an empty declaration that is not saved.
        /// </summary>
        public Declaration Declaration { get; private set; }

        /// <summary>
        /// Customs code (as the sheet gives it) of each fur that is a main fur in some row, so that
        /// the other furs of a row get the code too. The first row naming a fur wins.
        /// </summary>
        public static IDictionary<string, string> GenerateFurDictionary(DataRowCollection rows)
        {
            var result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DataRow row in rows)
            {
                string[] others;
                var main = SplitFurs(row, out others);
                var tnved = Common.GetString(row, Common.COLUMN_TNVED)?.Trim();
                if (!string.IsNullOrEmpty(main) && !string.IsNullOrEmpty(tnved) && !result.ContainsKey(main))
                    result[main] = tnved;
            }
            return result;
        }

        public static string GetGTIN_13(DataRow rowData)
        {
            return Common.GetString(rowData, Common.COLUMN_GTIN)?.Trim();
        }

        /// <summary>
        /// What is missing or unknown in the row, by column name; empty when the row can be imported.
        /// </summary>
        public Dictionary<string, string> Check()
        {
            var errors = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(ModelName))
                AddError(errors, Common.COLUMN_MODEL, "Не указана модель");
            if (string.IsNullOrEmpty(LabelNameString))
                AddError(errors, Common.COLUMN_DESCRIPTION, "Не указан тип модели");
            if (string.IsNullOrEmpty(BrandNameString))
                AddError(errors, Common.COLUMN_BRAND, "Не указан бренд");
            if (string.IsNullOrEmpty(ManufacturerString))
                AddError(errors, Common.COLUMN_MANUFACTURER, "Не указан производитель");
            if (string.IsNullOrEmpty(CountryString))
                AddError(errors, Common.COLUMN_COUNTRY, "Не указана страна");
            else if (Country == null)
                AddError(errors, Common.COLUMN_COUNTRY, $"Страна «{CountryString}» не найдена в справочнике");
            if (string.IsNullOrEmpty(SizeString))
                AddError(errors, Common.COLUMN_SIZE, "Не указан размер");
            if (string.IsNullOrEmpty(ColorString))
                AddError(errors, Common.COLUMN_COLOR, "Не указан цвет");
            if (string.IsNullOrEmpty(MainFurString))
                AddError(errors, Common.COLUMN_FURTYPE, "Не указан вид меха");
            else if (MainFur?.TNVED == null)
                AddError(errors, Common.COLUMN_TNVED, $"Не определён код ТН ВЭД для вида меха «{MainFurString}»");
            return errors;
        }

        /// <summary>
        /// A new template with the row's characteristics. The manufacturer is linked to the
        /// country and the brand to the manufacturer.
        /// </summary>
        public DressModelTemplate GetDressModelTemplate()
        {
            var template = new DressModelTemplate
            {
                ModelName = ModelName,
                LabelName = LabelName,
                BrandName = BrandName,
                Manufacturer = Manufacturer,
                Country = Country,
                MainFur = MainFur,
                OtherFurs = OtherFurs.ToList(),
                SleeveType = SleeveType,
                CollarType = CollarType,
                Declaration = string.IsNullOrEmpty(Declaration.Name) ? null : Declaration,
                Sex = Sex
            };
            template.FullName = DB.Helpers.ModelsHelper.GenerateLongName(template);

            if (Country != null && Manufacturer != null && !Country.Manufacturers.Contains(Manufacturer))
                Country.Manufacturers.Add(Manufacturer);
            if (Manufacturer != null && BrandName != null && !Manufacturer.BrandNames.Contains(BrandName))
                Manufacturer.BrandNames.Add(BrandName);

            return template;
        }

        private string Text(int column)
        {
            return column < _row.Table.Columns.Count ? Common.GetString(_row, column)?.Trim() : null;
        }

        private void AddError(Dictionary<string, string> errors, int column, string message)
        {
            var name = column < _row.Table.Columns.Count ? _row.Table.Columns[column].ColumnName : _row.Table.Columns[0].ColumnName;
            errors[name] = errors.ContainsKey(name) ? errors[name] + "; " + message : message;
        }

        /// <summary>
        /// The main fur and the other furs of a row: the fur column holds them joined with "+";
        /// the f08_0201 layout also has a column of other furs.
        /// </summary>
        private static string SplitFurs(DataRow row, out string[] others)
        {
            var furs = SplitNames(Common.GetString(row, Common.COLUMN_FURTYPE));
            if (ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use && Common.COLUMN_FURTYPE_ANOTHER < row.Table.Columns.Count)
                furs.AddRange(SplitNames(Common.GetString(row, Common.COLUMN_FURTYPE_ANOTHER)));
            others = furs.Skip(1).ToArray();
            return furs.FirstOrDefault();
        }

        private static List<string> SplitNames(string text)
        {
            return (text ?? "")
                .Split(FurSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToList();
        }

        private static Sex ParseSex(string value)
        {
            if (string.Equals(value, Common.SEX_MALE, StringComparison.InvariantCultureIgnoreCase))
                return Sex.Male;
            if (string.Equals(value, Common.SEX_FEMALE, StringComparison.InvariantCultureIgnoreCase))
                return Sex.Female;
            return Sex.UNKNOWN;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.InvariantCultureIgnoreCase);
        }

        private static T FindOrNew<T>(IEnumerable<T> items, string name, Func<T> create) where T : class, IDirectoryItemBase
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return items.FirstOrDefault(x => Same(x.Name, name)) ?? create();
        }

        private static T FindOrNewGs1<T>(IEnumerable<T> items, string value, Func<T> create) where T : class, DB.HardTypes.IDirectoryItemBaseGS1
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return items.FirstOrDefault(x => Same(x.GS1Value, value) || Same(x.Name, value)) ?? create();
        }

        /// <summary>
        /// The fur by name; a new fur gets the customs code the sheet gives for it.
        /// </summary>
        private FurType GetFur(string name, string tnved)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var fur = _database.FurTypes.FirstOrDefault(x => Same(x.Name, name));
            if (fur != null)
                return fur;

            if (string.IsNullOrEmpty(tnved))
                _furTypes.TryGetValue(name, out tnved);
            var code = string.IsNullOrEmpty(tnved)
                ? null
                : _database.TNVEDes.FirstOrDefault(x => Same(x.GS1Value, tnved) || Same(x.Number, tnved));
            return new FurType(name, code);
        }

        /// <summary>
        /// The declaration by number and date, or a new one.
        /// </summary>
        private Declaration GetDeclaration()
        {
            var number = Text(Common.COLUMN_CERT_NUMBER);
            if (string.IsNullOrEmpty(number))
                return new Declaration();

            var date = Common.COLUMN_CERT_DATE < _row.Table.Columns.Count ? Common.GetDateTime(_row, Common.COLUMN_CERT_DATE) : null;
            var found = _database.Declarations.FirstOrDefault(x => Same(x.Name, number) && x.DateOfIssue == date);
            if (found != null)
                return found;

            return new Declaration(number, DeclarationService.DetermineTypeAtName(number), date, false)
            {
                DeclarationType = _f08_0201 ? Text(Common.COLUMN_CERT_TYPE) : null
            };
        }
    }
}
