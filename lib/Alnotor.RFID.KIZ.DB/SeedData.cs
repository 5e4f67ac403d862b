/*
 * Fixed lists that fill the directories of a new database: garment names, colours, sizes,
 * countries, customs codes of fur clothing with the furs that fall under them, sleeve and collar
 * types, and names of sale papers. Countries pair a display name with a GS1 value and an optional
 * place: the first five carry places 1 to 5, the rest null. Every code given in Furs also appears
 * in Tnveds; several furs share one code, and furs without a code of their own point at
 * OtherFursTnved.
 */
using System;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// The directory entries the program comes with (see Context.Patch01).
    /// </summary>
    internal static class SeedData
    {
        /// <summary>
        /// The arrays are readonly fields, so the references cannot be replaced, but their elements
        /// can still be overwritten at run time.
        /// </summary>
        public static readonly string[] LabelNames =
        {
            "Шуба", "Полушубок", "Пальто", "Куртка", "Жакет", "Жилет", "Пуховик", "Плащ", "Накидка", "Палантин"
        };

        /// <summary>
        /// Twelve colours; the last one names the natural colour of the fur.
        /// </summary>
        public static readonly string[] Colors =
        {
            "Чёрный", "Белый", "Серый", "Коричневый", "Бежевый", "Синий", "Голубой", "Красный", "Бордовый",
            "Розовый", "Зелёный", "Натуральный"
        };

        /// <summary>
        /// Eighteen sizes from 38 to 72 in steps of 2, kept as strings rather than numbers.
        /// </summary>
        public static readonly string[] Sizes =
        {
            "38", "40", "42", "44", "46", "48", "50", "52", "54", "56", "58", "60", "62", "64", "66", "68", "70", "72"
        };

        /// <summary>
        /// Name, GS1 value (ISO 3166 numeric code and name), place in the list.
        /// </summary>
        public static readonly Tuple<string, string, int?>[] Countries =
        {
            Tuple.Create("Россия", "<643> РОССИЯ", (int?)1),
            Tuple.Create("Беларусь", "<112> БЕЛАРУСЬ", (int?)2),
            Tuple.Create("Казахстан", "<398> КАЗАХСТАН", (int?)3),
            Tuple.Create("Армения", "<051> АРМЕНИЯ", (int?)4),
            Tuple.Create("Киргизия", "<417> КИРГИЗИЯ", (int?)5),
            Tuple.Create("Китай", "<156> КИТАЙ", (int?)null),
            Tuple.Create("Греция", "<300> ГРЕЦИЯ", (int?)null),
            Tuple.Create("Италия", "<380> ИТАЛИЯ", (int?)null),
            Tuple.Create("Турция", "<792> ТУРЦИЯ", (int?)null),
            Tuple.Create("Финляндия", "<246> ФИНЛЯНДИЯ", (int?)null),
            Tuple.Create("Дания", "<208> ДАНИЯ", (int?)null),
            Tuple.Create("Германия", "<276> ГЕРМАНИЯ", (int?)null),
            Tuple.Create("Франция", "<250> ФРАНЦИЯ", (int?)null),
            Tuple.Create("Испания", "<724> ИСПАНИЯ", (int?)null),
            Tuple.Create("Канада", "<124> КАНАДА", (int?)null),
            Tuple.Create("США", "<840> США", (int?)null)
        };

        /// <summary>
        /// Customs code for fur clothing not named by another code.
        /// </summary>
        public const string OtherFursTnved = "4303101080";

        /// <summary>
        /// Customs codes of fur clothing: number, description.
        /// </summary>
        public static readonly Tuple<string, string>[] Tnveds =
        {
            Tuple.Create("4303101010", "Предметы одежды из меха норки"),
            Tuple.Create("4303101020", "Предметы одежды из меха нутрии"),
            Tuple.Create("4303101030", "Предметы одежды из меха песца или лисицы"),
            Tuple.Create("4303101040", "Предметы одежды из меха кролика или зайца"),
            Tuple.Create("4303101050", "Предметы одежды из меха енота"),
            Tuple.Create("4303101060", "Предметы одежды из меха овчины"),
            Tuple.Create(OtherFursTnved, "Предметы одежды из прочего меха")
        };

        /// <summary>
        /// Furs and their customs codes.
        /// </summary>
        public static readonly Tuple<string, string>[] Furs =
        {
            Tuple.Create("Норка", "4303101010"),
            Tuple.Create("Нутрия", "4303101020"),
            Tuple.Create("Песец", "4303101030"),
            Tuple.Create("Лисица", "4303101030"),
            Tuple.Create("Кролик", "4303101040"),
            Tuple.Create("Заяц", "4303101040"),
            Tuple.Create("Енот", "4303101050"),
            Tuple.Create("Овчина", "4303101060"),
            Tuple.Create("Соболь", OtherFursTnved),
            Tuple.Create("Каракуль", OtherFursTnved),
            Tuple.Create("Бобр", OtherFursTnved),
            Tuple.Create("Ондатра", OtherFursTnved),
            Tuple.Create("Шиншилла", OtherFursTnved),
            Tuple.Create("Куница", OtherFursTnved)
        };

        /// <summary>
        /// Four sleeve types; the last stands for a garment without sleeves.
        /// </summary>
        public static readonly string[] SleeveTypes = { "Длинный", "Три четверти", "Короткий", "Без рукавов" };

        /// <summary>
        /// Six collar types, the last for a garment with none.
        /// </summary>
        public static readonly string[] CollarTypes = { "Стойка", "Отложной", "Шалевый", "Английский", "Капюшон", "Без воротника" };

        /// <summary>
        /// Two names for the SalePositionDocType directory; a position's DocName is separate text.
        /// </summary>
        public static readonly string[] SaleDocTypes = { "Кассовый чек", "Товарный чек" };
    }
}
