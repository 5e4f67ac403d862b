using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.HardTypes;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Наименование изделия на этикетке (шуба, жакет, ...).
    /// </summary>
    public class LabelName : IEditableDirectoryItemBase
    {
        public LabelName()
        {
        }

        public LabelName(string name, bool isDefault)
        {
            Name = name;
            IsDefault = isDefault;
        }

        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The entry came with the program.
        /// </summary>
        public bool IsDefault { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Производитель; the countries it works in and the brands it makes.
    /// </summary>
    public class Manufacturer : IEditableDirectoryItemBase
    {
        public Manufacturer()
        {
            BrandNames = new List<BrandName>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Адрес производства.
        /// </summary>
        public string AddressRegistered { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Brands the manufacturer makes.
        /// </summary>
        /// <remarks>
        /// Marked Required so that loading the set includes the links: a many-to-many link is not
        /// filled in by loading both sides alone. The list itself may be empty.
        /// </remarks>
        [Required]
        public List<BrandName> BrandNames { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Бренд (торговая марка).
    /// </summary>
    public class BrandName : IEditableDirectoryItemBase
    {
        public BrandName()
        {
            Manufacturers = new List<Manufacturer>();
            UsedIn = new List<DressModelTemplate>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        [InverseProperty("BrandNames")]
        public ICollection<Manufacturer> Manufacturers { get; set; }

        /// <summary>
        /// The templates of this brand.
        /// </summary>
        [InverseProperty("BrandName")]
        public ICollection<DressModelTemplate> UsedIn { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Страна производства, with its value in the GS1 catalogue.
    /// </summary>
    public class Country : IDirectoryItemBaseGS1
    {
        public Country()
        {
            Manufacturers = new List<Manufacturer>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public string GS1Value { get; set; }

        /// <summary>
        /// Place in the list; countries without one come after.
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Manufacturers working in the country.
        /// </summary>
        /// <remarks>
        /// Marked Required so that loading the set includes the links: a many-to-many link is not
        /// filled in by loading both sides alone. The list itself may be empty.
        /// </remarks>
        [Required]
        public List<Manufacturer> Manufacturers { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Тип рукава, with its value in the GS1 catalogue.
    /// </summary>
    public class SleeveType : IDirectoryItemBaseGS1
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string GS1Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Тип воротника, with its value in the GS1 catalogue.
    /// </summary>
    public class CollarType : IDirectoryItemBaseGS1
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string GS1Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Цвет.
    /// </summary>
    public class Color : IDirectoryItemBase
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Размер.
    /// </summary>
    public class Size : IDirectoryItemBase
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public SizeGroup Group { get; set; }

        /// <summary>
        /// The size is a value of the GS1 template f08_0201.
        /// </summary>
        public bool IsGs1Template_f08_0201 { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Вид меха, with the customs code goods of this fur are declared under.
    /// </summary>
    public class FurType : IEditableDirectoryItemBase
    {
        public FurType()
        {
        }

        public FurType(string name, TNVED tnved)
            : this()
        {
            Name = name;
            TNVED = tnved;
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// The fur is a value of the GS1 template f08_0201.
        /// </summary>
        public bool IsGs1Template_f08_0201 { get; set; }

        public TNVED TNVED { get; set; }

        /// <summary>
        /// The same fur type is the one with the same name: a fur type entered again is the one
        /// already stored. Without a name only the object itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as FurType;
            return ReferenceEquals(this, other) || (other != null && !string.IsNullOrEmpty(Name) && Name == other.Name);
        }

        public override int GetHashCode()
        {
            return string.IsNullOrEmpty(Name) ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this) : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Код ТН ВЭД.
    /// </summary>
    public class TNVED
    {
        public TNVED()
        {
            FurTypes = new List<FurType>();
        }

        public int ID { get; set; }

        /// <summary>
        /// The ten-digit code.
        /// </summary>
        public string Number { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The code as the GS1 catalogue writes it.
        /// </summary>
        public string GS1Value { get; set; }

        public ICollection<FurType> FurTypes { get; set; }

        public override string ToString()
        {
            return GS1Value;
        }
    }

    /// <summary>
    /// Декларация о соответствии (сертификат).
    /// </summary>
    public class Declaration : IEditableDirectoryItemBase
    {
        public Declaration()
        {
        }

        public Declaration(string name, NumberType numberType, DateTime? dateOfIssue, bool isDefault)
        {
            Name = name;
            NumberType = numberType;
            DateOfIssue = dateOfIssue;
            IsDefault = isDefault;
        }

        public int ID { get; set; }

        /// <summary>
        /// Номер декларации.
        /// </summary>
        public string Name { get; set; }

        public NumberType NumberType { get; set; }

        public DateTime? DateOfIssue { get; set; }

        /// <summary>
        /// Kind of the document, one of Gs1SourceData_f08_0201.GetDeclarationTypes().
        /// </summary>
        public string DeclarationType { get; set; }

        public bool IsDefault { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Изображение модели; the file lies in the program's images folder.
    /// </summary>
    public class Image
    {
        public int ID { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// Вид изделия. Kept in the database and loaded with it; the program does not use it otherwise.
    /// </summary>
    public class DressType
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Склад (торговая точка).
    /// </summary>
    public class Store
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Контрагент: the sender or receiver of goods.
    /// </summary>
    public class Organization
    {
        public int ID { get; set; }

        /// <summary>
        /// Global location number; identifies the organization in the state system.
        /// </summary>
        public string GLN { get; set; }

        public string INN { get; set; }

        public string KPP { get; set; }

        public string FullName { get; set; }

        public string Address { get; set; }

        public bool Favorite { get; set; }

        /// <summary>
        /// The organization came from the state system, not from the user.
        /// </summary>
        public bool IsFromExternalSource { get; set; }

        public bool IsGISMMember { get; set; }

        /// <summary>
        /// The same organization is the one with the same GLN: a participant found in the state
        /// system is the one already stored. Without a GLN only the object itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Organization;
            return ReferenceEquals(this, other) || (other != null && !string.IsNullOrEmpty(GLN) && GLN == other.GLN);
        }

        public override int GetHashCode()
        {
            return string.IsNullOrEmpty(GLN) ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this) : GLN.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
