using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// The "unknown" directory entries and the data patches run after loading. Each patch only
    /// adds or changes what is missing, so running it again changes nothing.
    /// </summary>
    public partial class Context
    {
        public const string UnknownName = "Не определён";

        private Manufacturer _unknowManufacturer;
        private BrandName _unknowBrandName;

        /// <summary>
        /// Производитель «Не определён», made (and added, not saved) on first use.
        /// </summary>
        public Manufacturer UnknowManufacturer
        {
            get
            {
                if (_unknowManufacturer == null)
                {
                    _unknowManufacturer = Manufacturers.Local.FirstOrDefault(x => x.IsDefault && x.Name == UnknownName)
                        ?? Manufacturers.FirstOrDefault(x => x.IsDefault && x.Name == UnknownName);
                    if (_unknowManufacturer == null)
                    {
                        _unknowManufacturer = new Manufacturer { Name = UnknownName, IsDefault = true };
                        Manufacturers.Add(_unknowManufacturer);
                    }
                }
                return _unknowManufacturer;
            }
        }

        /// <summary>
        /// Бренд «Не определён» of the unknown manufacturer, made (and added, not saved) on first use.
        /// </summary>
        public BrandName UnknowBrandName
        {
            get
            {
                if (_unknowBrandName == null)
                {
                    _unknowBrandName = BrandNames.Local.FirstOrDefault(x => x.IsDefault && x.Name == UnknownName)
                        ?? BrandNames.FirstOrDefault(x => x.IsDefault && x.Name == UnknownName);
                    if (_unknowBrandName == null)
                    {
                        _unknowBrandName = new BrandName { Name = UnknownName, IsDefault = true };
                        BrandNames.Add(_unknowBrandName);
                    }
                }
                if (!UnknowManufacturer.BrandNames.Contains(_unknowBrandName))
                    UnknowManufacturer.BrandNames.Add(_unknowBrandName);
                return _unknowBrandName;
            }
        }

        /// <summary>
        /// Fills the directories the program comes with (label names, colours, sizes, countries,
        /// customs codes, furs, sleeve and collar types, sale document kinds, the unknown
        /// manufacturer and brand): a directory gets them while it is empty.
        /// </summary>
        public void Patch01()
        {
            if (!LabelNames.Any())
                LabelNames.AddRange(SeedData.LabelNames.Select(x => new LabelName(x, true)));

            if (!Colors.Any())
                Colors.AddRange(SeedData.Colors.Select(x => new Color { Name = x, IsDefault = true }));

            if (!Sizes.Any())
                Sizes.AddRange(SeedData.Sizes.Select(x => new Size { Name = x, Group = SizeGroup.Default }));

            if (!Countries.Any())
                Countries.AddRange(SeedData.Countries.Select(x => new Country { Name = x.Item1, GS1Value = x.Item2, Index = x.Item3 }));

            if (!TNVEDes.Any())
                TNVEDes.AddRange(SeedData.Tnveds.Select(x => new TNVED { Number = x.Item1, Description = x.Item2, GS1Value = $"<{x.Item1}> {x.Item2.ToUpperInvariant()}" }));

            if (!SleeveType.Any())
                SleeveType.AddRange(SeedData.SleeveTypes.Select(x => new SleeveType { Name = x, GS1Value = x.ToUpperInvariant() }));

            if (!CollarType.Any())
                CollarType.AddRange(SeedData.CollarTypes.Select(x => new CollarType { Name = x, GS1Value = x.ToUpperInvariant() }));

            if (!SalePositionDocType.Any())
                SalePositionDocType.AddRange(SeedData.SaleDocTypes.Select(x => new SalePositionDocType { Name = x }));

            if (!FurTypes.Any())
            {
                // The customs codes may have been added just above, so the local cache is looked in.
                foreach (var fur in SeedData.Furs)
                    FurTypes.Add(new FurType(fur.Item1, TNVEDes.Local.FirstOrDefault(x => x.Number == fur.Item2)) { IsDefault = true });
            }

            // Both are made when missing; the brand belongs to the manufacturer.
            _ = UnknowBrandName;

            if (ChangeTracker.HasChanges())
                SaveChanges();
        }

        /// <summary>
        /// Adds the sizes and furs of the GS1 template f08_0201 that are missing and marks them as
        /// the template's.
        /// </summary>
        public void Patch02_Gs1_f08_0201()
        {
            var sizes = Sizes.ToList();
            foreach (var name in Gs1SourceData_f08_0201.GetSizes())
            {
                var size = sizes.FirstOrDefault(x => x.Group == SizeGroup.User && string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase));
                if (size == null)
                {
                    size = new Size { Name = name, Group = SizeGroup.User };
                    Sizes.Add(size);
                }
                if (!size.IsGs1Template_f08_0201)
                    size.IsGs1Template_f08_0201 = true;
            }

            var furs = FurTypes.ToList();
            var otherFursCode = TNVEDes.FirstOrDefault(x => x.Number == SeedData.OtherFursTnved);
            foreach (var name in Gs1SourceData_f08_0201.GetFurs())
            {
                var fur = furs.FirstOrDefault(x => string.Equals((x.Name ?? "").Trim(), name, StringComparison.InvariantCultureIgnoreCase));
                if (fur == null)
                {
                    var code = SeedData.Furs.FirstOrDefault(x => string.Equals(x.Item1, name, StringComparison.InvariantCultureIgnoreCase))?.Item2;
                    fur = new FurType(name, code == null ? otherFursCode : TNVEDes.FirstOrDefault(x => x.Number == code));
                    FurTypes.Add(fur);
                }
                if (!fur.IsGs1Template_f08_0201)
                    fur.IsGs1Template_f08_0201 = true;
            }

            if (ChangeTracker.HasChanges())
                SaveChanges();
        }

        /// <summary>
        /// No declaration is a default one: declarations are the user's own.
        /// </summary>
        public void Patch03_ResetFlagIsDefaultForDeclarations()
        {
            foreach (var declaration in Declarations.Where(x => x.IsDefault).ToList())
                declaration.IsDefault = false;

            if (ChangeTracker.HasChanges())
                SaveChanges();
        }
    }
}
