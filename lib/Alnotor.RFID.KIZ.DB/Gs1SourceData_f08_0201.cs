using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Values of the GS1 catalogue template f08_0201 for fur goods: the kinds of conformity
    /// documents, the sizes, and the furs with the names the template accepts for each.
    /// </summary>
    public static class Gs1SourceData_f08_0201
    {
        private static readonly string[] DeclarationTypes =
        {
            "ДЕКЛАРАЦИЯ О СООТВЕТСТВИИ",
            "СЕРТИФИКАТ СООТВЕТСТВИЯ",
            "СВИДЕТЕЛЬСТВО О ГОСУДАРСТВЕННОЙ РЕГИСТРАЦИИ",
            "ОТКАЗНОЕ ПИСЬМО"
        };

        private static readonly string[] Sizes =
        {
            "XXS", "XS", "S", "M", "L", "XL", "XXL", "3XL", "4XL", "5XL"
        };

        /// <summary>
        /// Each fur of the template with the names it may be given, the fur's own name first.
        /// </summary>
        private static readonly Dictionary<string, string[]> Furs = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "НОРКА", new[] { "НОРКА", "НОРКА ДИКАЯ", "НОРКА КЛЕТОЧНАЯ" } },
            { "СОБОЛЬ", new[] { "СОБОЛЬ", "СОБОЛЬ БАРГУЗИНСКИЙ" } },
            { "ЛИСИЦА", new[] { "ЛИСИЦА", "ЛИСИЦА КРАСНАЯ", "ЛИСИЦА СЕРЕБРИСТО-ЧЁРНАЯ", "ЛИСИЦА ПЛАТИНОВАЯ" } },
            { "ПЕСЕЦ", new[] { "ПЕСЕЦ", "ПЕСЕЦ ГОЛУБОЙ", "ПЕСЕЦ БЕЛЫЙ", "ПЕСЕЦ ВУАЛЕВЫЙ" } },
            { "КРОЛИК", new[] { "КРОЛИК", "КРОЛИК РЕКС", "КРОЛИК ОРИЛАГ" } },
            { "ЗАЯЦ", new[] { "ЗАЯЦ", "ЗАЯЦ-БЕЛЯК", "ЗАЯЦ-РУСАК" } },
            { "ЕНОТ", new[] { "ЕНОТ", "ЕНОТ-ПОЛОСКУН" } },
            { "ЕНОТОВИДНАЯ СОБАКА", new[] { "ЕНОТОВИДНАЯ СОБАКА" } },
            { "НУТРИЯ", new[] { "НУТРИЯ" } },
            { "ОВЧИНА", new[] { "ОВЧИНА", "ОВЧИНА МЕХОВАЯ", "МУТОН", "ТОСКАНА" } },
            { "КАРАКУЛЬ", new[] { "КАРАКУЛЬ", "КАРАКУЛЬЧА", "СВАКАРА" } },
            { "БОБР", new[] { "БОБР" } },
            { "ОНДАТРА", new[] { "ОНДАТРА" } },
            { "ШИНШИЛЛА", new[] { "ШИНШИЛЛА" } },
            { "КУНИЦА", new[] { "КУНИЦА" } },
            { "РЫСЬ", new[] { "РЫСЬ" } },
            { "КОЙОТ", new[] { "КОЙОТ" } },
            { "ВОЛК", new[] { "ВОЛК" } },
            { "БЕЛКА", new[] { "БЕЛКА" } },
            { "ХОРЬ", new[] { "ХОРЬ" } }
        };

        /// <summary>
        /// Виды документов о соответствии.
        /// </summary>
        public static string[] GetDeclarationTypes()
        {
            return DeclarationTypes.ToArray();
        }

        /// <summary>
        /// The names the template accepts for the fur; none for a fur the template does not know
        /// (or no fur), so no alias can be chosen for it.
        /// </summary>
        public static IEnumerable<string> GetFuresAliasList(string furName)
        {
            string[] aliases;
            if (string.IsNullOrWhiteSpace(furName) || !Furs.TryGetValue(furName.Trim(), out aliases))
                return new string[0];
            return aliases;
        }

        /// <summary>
        /// Размеры шаблона.
        /// </summary>
        public static IEnumerable<string> GetSizes()
        {
            return Sizes;
        }

        /// <summary>
        /// Виды меха шаблона.
        /// </summary>
        public static IEnumerable<string> GetFurs()
        {
            return Furs.Keys;
        }
    }
}
