using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.HardTypes;
using Alnotor.RFID.KIZ.DB.Helpers;
using Newtonsoft.Json;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// A concrete model: a template in one colour and size, painted or not, with its GTIN. The
    /// characteristics are kept as copies (FixedItem), so later edits of a directory entry do not
    /// change a model that already has a GTIN; UpdateFromDressModelTemplate copies them again.
    /// </summary>
    public class DressModel : IHidable, ILogTrackerEntity
    {
        /// <summary>
        /// Names longer than this do not fit the label and the GS1 description.
        /// </summary>
        public const int FullNameLengthLimit = 80;

        private FixedItem _labelName = new FixedItem();
        private FixedItem _manufacturer = new FixedItem();
        private FixedItem _brandName = new FixedItem();
        private FixedItem _mainFur = new FixedItem();
        private FixedItem _color = new FixedItem();
        private FixedItem _size = new FixedItem();
        private FixedItem _declaration = new FixedItem();
        private FixedItemGS1 _country = new FixedItemGS1();
        private FixedItemGS1 _sleeveType = new FixedItemGS1();
        private FixedItemGS1 _collarType = new FixedItemGS1();

        public DressModel()
        {
            RemainMovements = new List<RemainMovement>();
        }

        /// <summary>
        /// A new model of the template in the given colour and size.
        /// </summary>
        public DressModel(DressModelTemplate template, Color color, Size size, bool painted)
            : this()
        {
            Color = new FixedItem(color);
            Size = new FixedItem(size);
            Painted = painted;
            UpdateFromDressModelTemplate(template);
        }

        public int ID { get; set; }

        public string ModelName { get; set; }

        /// <summary>
        /// Name on the label; may be empty or too long, see CorrectFullName.
        /// </summary>
        public string FullName { get; set; }

        public string GTIN { get; set; }

        /// <summary>
        /// Артикул производителя.
        /// </summary>
        public string AdditionalCode { get; set; }

        public decimal Price { get; set; }

        public decimal DiscountPrice { get; set; }

        public bool Painted { get; set; }

        public Sex Sex { get; set; }

        public bool? HasHood { get; set; }

        public string ImageName { get; set; }

        public DateTime? DeclarationDate { get; set; }

        /// <summary>
        /// The model came from the state marking system, not from a template of this program.
        /// </summary>
        public bool FromGism { get; set; }

        public bool IsHide { get; set; }

        /// <summary>
        /// Template the model was made from; null for models that came from outside.
        /// </summary>
        public DressModelTemplate DressModelTemplate { get; set; }

        public FixedItem LabelName { get => _labelName; set => _labelName = value ?? new FixedItem(); }

        public FixedItem Manufacturer { get => _manufacturer; set => _manufacturer = value ?? new FixedItem(); }

        public FixedItem BrandName { get => _brandName; set => _brandName = value ?? new FixedItem(); }

        public FixedItem MainFur { get => _mainFur; set => _mainFur = value ?? new FixedItem(); }

        public FixedItem Color { get => _color; set => _color = value ?? new FixedItem(); }

        public FixedItem Size { get => _size; set => _size = value ?? new FixedItem(); }

        public FixedItem Declaration { get => _declaration; set => _declaration = value ?? new FixedItem(); }

        public FixedItemGS1 Country { get => _country; set => _country = value ?? new FixedItemGS1(); }

        public FixedItemGS1 SleeveType { get => _sleeveType; set => _sleeveType = value ?? new FixedItemGS1(); }

        public FixedItemGS1 CollarType { get => _collarType; set => _collarType = value ?? new FixedItemGS1(); }

        /// <summary>
        /// The other furs, stored as a list of names (OtherFursData). The collection given back is
        /// a copy that cannot be changed in place: assign a new list to change it.
        /// </summary>
        [NotMapped]
        public ICollection<FixedItem> OtherFurs
        {
            get
            {
                var names = string.IsNullOrEmpty(OtherFursData)
                    ? new string[0]
                    : JsonConvert.DeserializeObject<string[]>(OtherFursData);
                return names.Select(x => new FixedItem { Name = x }).ToArray();
            }
            set
            {
                OtherFursData = value == null || value.Count == 0
                    ? null
                    : JsonConvert.SerializeObject(value.Select(x => x.Name).ToArray());
            }
        }

        /// <summary>
        /// Column behind OtherFurs: the names as a JSON array.
        /// </summary>
        public string OtherFursData { get; set; }

        public ICollection<RemainMovement> RemainMovements { get; set; }

        /// <summary>
        /// FullName, or a generated name when FullName is empty or too long.
        /// </summary>
        [NotMapped]
        public string CorrectFullName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FullName) || FullName.Length > FullNameLengthLimit)
                    return GenerateFullName();
                return FullName;
            }
        }

        [NotMapped]
        public string PaintedString => Painted ? "Крашеный" : "Не крашеный";

        /// <summary>
        /// Name built from the label name, model name, main fur, colour, size and painting.
        /// </summary>
        public string GenerateFullName()
        {
            return ModelsHelper.GenerateLongName(LabelName.Name, ModelName, MainFur.Name, Color.Name, Size.Name, Painted);
        }

        /// <summary>
        /// Copies the template's characteristics; colour, size, painting, GTIN and prices stay.
        /// </summary>
        public void UpdateFromDressModelTemplate(DressModelTemplate template)
        {
            DressModelTemplate = template;
            ModelName = template.ModelName;
            LabelName = template.LabelName == null ? null : new FixedItem(template.LabelName);
            Manufacturer = template.Manufacturer == null ? null : new FixedItem(template.Manufacturer);
            BrandName = template.BrandName == null ? null : new FixedItem(template.BrandName);
            MainFur = template.MainFur == null ? null : new FixedItem(template.MainFur);
            Declaration = template.Declaration == null ? null : new FixedItem(template.Declaration);
            DeclarationDate = template.Declaration?.DateOfIssue;
            Country = template.Country == null ? null : new FixedItemGS1(template.Country);
            SleeveType = template.SleeveType == null ? null : new FixedItemGS1(template.SleeveType);
            CollarType = template.CollarType == null ? null : new FixedItemGS1(template.CollarType);
            OtherFurs = template.OtherFurs.Select(x => new FixedItem(x)).ToList();
            Sex = template.Sex;
            HasHood = template.HasHood;
            ImageName = template.MainImagePath;
        }

        int ILogTrackerEntity.Id => ID;

        public override string ToString()
        {
            return CorrectFullName;
        }
    }
}
