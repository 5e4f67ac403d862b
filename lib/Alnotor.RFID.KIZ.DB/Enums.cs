using System.ComponentModel;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Пол изделия.
    /// </summary>
    public enum Sex
    {
        [Description("Без указания пола")]
        UNKNOWN = 0,
        [Description("Мужской")]
        Male = 1,
        [Description("Женский")]
        Female = 2,
        [Description("Унисекс")]
        UnisexUt = 3
    }

    /// <summary>
    /// Вид крепления КИЗ; the numbers are the state system's sign_type codes. The description is
    /// the word that names the kind in the system's category text.
    /// </summary>
    public enum SignTypeEnum
    {
        [Description("Вшивной")]
        Sewn = 1,
        [Description("Навесной")]
        Hanging = 2,
        [Description("Клеевой")]
        Glued = 3
    }

    /// <summary>
    /// Происхождение товара; the numbers are the state system's origin_id codes. Green marks are
    /// for goods made in the Union, red ones for imported goods.
    /// </summary>
    public enum SignOriginEnum
    {
        [Description("зеленый")]
        Inland = 1,
        [Description("красный")]
        Imported = 2
    }

    /// <summary>
    /// Размер КИЗ; the numbers are the state system's sign_size_type codes. Default has no
    /// description, so it is what is left when the text names no size.
    /// </summary>
    public enum SignSizeEnum
    {
        Default = 1,
        [Description("длинный")]
        Long = 2
    }

    /// <summary>
    /// Kind of a document sent to the state marking system; it chooses the XML it is exported to.
    /// </summary>
    public enum DocumentType
    {
        None = 0,
        Marking = 1,
        RepeatMarking = 2,
        Recode = 3,
        Sale = 4,
        KIZReject = 5,
        KIZRejectMarked = 6,
        SaleReturn = 7,
        Move = 8,
        Query = 9,
        MoveCommitSigns = 10,
        MoveOrderCommit = 11,
        MoveOrderCancel = 12,
        Remarking = 13
    }

    /// <summary>
    /// Группа размеров в справочнике.
    /// </summary>
    public enum SizeGroup
    {
        /// <summary>
        /// Размеры, реализуемые пользователем: those the user adds, and the sizes of the GS1
        /// template f08_0201.
        /// </summary>
        User = 0,
        /// <summary>
        /// Размеры, определённые уполномоченным органом.
        /// </summary>
        Default = 1,
        /// <summary>
        /// Прочие размеры.
        /// </summary>
        Other = 2
    }

    /// <summary>
    /// Тип номера декларации (сертификата). ТС and ТС_N are written in Cyrillic letters; RU, TC
    /// and TCNo are the Latin names the declaration service uses for the same kinds.
    /// </summary>
    public enum NumberType
    {
        EAC = 0,
        ROSS = 1,
        ТС = 2,
        ТС_N = 3,
        Forbidden = 4,
        Rectangle = 5,
        RU = ROSS,
        TC = ТС,
        TCNo = ТС_N
    }

    /// <summary>
    /// Тип маркируемого товара.
    /// </summary>
    public enum MarkingItemProductType
    {
        Undefined = 0,
        [Description("Собственный товар")]
        Standard = 1,
        [Description("Комиссионный товар")]
        Commissioned = 2,
        [Description("Ввезённый товар")]
        Imported = 3,
        [Description("Товар, возвращённый без КИЗ")]
        ReturnedWithoutKIZ = 4,
        [Description("Маркировка при продаже")]
        Sale = 5,
        [Description("Единица товара")]
        unit = 6
    }
}
