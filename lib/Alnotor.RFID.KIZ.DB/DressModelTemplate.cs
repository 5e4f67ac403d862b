using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.CompilerServices;
using Alnotor.RFID.KIZ.DB.Abstract;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// A model template: the characteristics shared by all models of one article, as links to the
    /// directories. Concrete models (colour, size, painting) are made from it.
    /// </summary>
    public class DressModelTemplate : IHidable, INotifyPropertyChanged, ICloneable, ILogTrackerEntity
    {
        private string _modelName;
        private string _fullName;
        private LabelName _labelName;
        private Manufacturer _manufacturer;
        private BrandName _brandName;
        private Country _country;
        private Declaration _declaration;
        private FurType _mainFur;
        private string _mainFurAlias;
        private string _secondFurAlias;
        private string _thirdFurAlias;
        private SleeveType _sleeveType;
        private CollarType _collarType;
        private Sex _sex;
        private bool? _hasHood;
        private bool _isHide;
        private bool _isLocked;
        private List<FurType> _otherFurs;

        public DressModelTemplate()
        {
            _otherFurs = new List<FurType>();
            Images = new List<Image>();
            DressModelInstants = new List<DressModel>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }

        public string ModelName { get => _modelName; set => Set(ref _modelName, value); }

        public string FullName { get => _fullName; set => Set(ref _fullName, value); }

        public LabelName LabelName { get => _labelName; set => Set(ref _labelName, value); }

        public Manufacturer Manufacturer { get => _manufacturer; set => Set(ref _manufacturer, value); }

        public BrandName BrandName { get => _brandName; set => Set(ref _brandName, value); }

        public Country Country { get => _country; set => Set(ref _country, value); }

        public Declaration Declaration { get => _declaration; set => Set(ref _declaration, value); }

        public FurType MainFur { get => _mainFur; set => Set(ref _mainFur, value); }

        /// <summary>
        /// Name of the main fur as the GS1 template f08_0201 spells it.
        /// </summary>
        public string MainFurAlias { get => _mainFurAlias; set => Set(ref _mainFurAlias, value); }

        public string SecondFurAlias { get => _secondFurAlias; set => Set(ref _secondFurAlias, value); }

        public string ThirdFurAlias { get => _thirdFurAlias; set => Set(ref _thirdFurAlias, value); }

        public SleeveType SleeveType { get => _sleeveType; set => Set(ref _sleeveType, value); }

        public CollarType CollarType { get => _collarType; set => Set(ref _collarType, value); }

        public Sex Sex { get => _sex; set => Set(ref _sex, value); }

        public bool? HasHood { get => _hasHood; set => Set(ref _hasHood, value); }

        public bool IsHide { get => _isHide; set => Set(ref _isHide, value); }

        /// <summary>
        /// Set once a model of the template has a GTIN; then only an administrator edits it.
        /// </summary>
        public bool IsLocked { get => _isLocked; set => Set(ref _isLocked, value); }

        /// <summary>
        /// Other furs, in order: the second fur first, then the third.
        /// </summary>
        /// <remarks>
        /// Marked Required so that loading the set includes the links: a many-to-many link is not
        /// filled in by loading both sides alone. The list itself may be empty.
        /// </remarks>
        [Required]
        public List<FurType> OtherFurs { get => _otherFurs; set => Set(ref _otherFurs, value); }

        public ICollection<Image> Images { get; set; }

        /// <summary>
        /// The models made from this template.
        /// </summary>
        public ICollection<DressModel> DressModelInstants { get; set; }

        /// <summary>
        /// File name of the main image (the last one added), or null without images.
        /// </summary>
        [NotMapped]
        public string MainImagePath => Images?.OrderBy(x => x.ID == 0 ? int.MaxValue : x.ID).LastOrDefault()?.FileName;

        /// <summary>
        /// Adds the image; the last added image is the main one.
        /// </summary>
        public void AddImage(Image image)
        {
            Images.Add(image);
            RaisePropertyChanged(nameof(MainImagePath));
        }

        /// <summary>
        /// A new, unsaved template with the same characteristics and images, not hidden and not
        /// locked, without models.
        /// </summary>
        public object Clone()
        {
            var clone = new DressModelTemplate
            {
                ModelName = ModelName,
                FullName = FullName,
                LabelName = LabelName,
                Manufacturer = Manufacturer,
                BrandName = BrandName,
                Country = Country,
                Declaration = Declaration,
                MainFur = MainFur,
                MainFurAlias = MainFurAlias,
                SecondFurAlias = SecondFurAlias,
                ThirdFurAlias = ThirdFurAlias,
                SleeveType = SleeveType,
                CollarType = CollarType,
                Sex = Sex,
                HasHood = HasHood,
                OtherFurs = OtherFurs.ToList()
            };
            foreach (var image in Images)
                clone.Images.Add(new Image { FileName = image.FileName });
            return clone;
        }

        int ILogTrackerEntity.Id => ID;

        public override string ToString()
        {
            return FullName;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaisePropertyChanged(propertyName);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
