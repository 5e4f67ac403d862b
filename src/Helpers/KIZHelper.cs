/*
 * Supplies the catalogue of control identification mark kinds and parses and checks the text that
 * identifies them. GetKIZDescriptions builds the twelve combinations of type, origin and size once
 * and keeps them in a static field for every later caller. Parse<T> maps free text to an enum
 * value by looking for each value's Description text inside it, and GetDescription caches those
 * lookups. NormalizeAndValidate rewrites a mark number in place into one standard form.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Вспомогательные методы и классы
    /// </summary>
    public static class KIZHelper
    {
        /// <summary>
        /// Built lazily on the first call to GetKIZDescriptions; null means the list has not been
        /// built yet.
        /// </summary>
        private static List<KIZDescription> _KIZDescriptions = null;

        /// <summary>
        /// Returns the same list instance on every call, so changes a caller makes to it are seen
        /// by every later caller.
        /// </summary>
        public static List<KIZDescription> GetKIZDescriptions()
        {
            if (_KIZDescriptions == null)
            {
                _KIZDescriptions = new List<KIZDescription>()
                {
                    new KIZDescription(SignTypeEnum.Sewn, SignOriginEnum.Inland, SignSizeEnum.Default, "Вшивной зеленый 53х101,6"),
                    new KIZDescription(SignTypeEnum.Hanging, SignOriginEnum.Inland, SignSizeEnum.Default, "Навесной зеленый 53х80"),
                    new KIZDescription(SignTypeEnum.Glued, SignOriginEnum.Inland, SignSizeEnum.Default, "Клеевой зеленый 53х80"),

                    new KIZDescription(SignTypeEnum.Sewn, SignOriginEnum.Imported, SignSizeEnum.Default, "Вшивной красный 53х101,6"),
                    new KIZDescription(SignTypeEnum.Hanging, SignOriginEnum.Imported, SignSizeEnum.Default, "Навесной красный 53х80"),
                    new KIZDescription(SignTypeEnum.Glued, SignOriginEnum.Imported, SignSizeEnum.Default, "Клеевой красный 53х80"),

                    new KIZDescription(SignTypeEnum.Sewn, SignOriginEnum.Inland, SignSizeEnum.Long, "Вшивной зеленый длинный 25x170"),
                    new KIZDescription(SignTypeEnum.Hanging, SignOriginEnum.Inland, SignSizeEnum.Long, "Навесной зеленый длинный 25x160"),
                    new KIZDescription(SignTypeEnum.Glued, SignOriginEnum.Inland, SignSizeEnum.Long, "Клеевой зеленый длинный 25x160"),

                    new KIZDescription(SignTypeEnum.Sewn, SignOriginEnum.Imported, SignSizeEnum.Long, "Вшивной красный длинный 25x170"),
                    new KIZDescription(SignTypeEnum.Hanging, SignOriginEnum.Imported, SignSizeEnum.Long, "Навесной красный длинный 25x160"),
                    new KIZDescription(SignTypeEnum.Glued, SignOriginEnum.Imported, SignSizeEnum.Long, "Клеевой красный длинный 25x160")
                };

                // Every entry is grouped by the KIZDescription type's own equality, so any two
                // entries that compare equal stop the build with an exception.
                if (_KIZDescriptions.GroupBy(x => x).Any(g => g.Count() > 1))
                    throw new InvalidOperationException("Ошибка при создании списка типов КИЗ - имеются повторяющиеся значения!");
            }

            return _KIZDescriptions;
        }

        /// <summary>
        /// The country codes accepted as the first segment of a mark number, in upper case to match
        /// the upper-cased input.
        /// </summary>
        private static readonly string[] Countries = new string[] { "AM", "BY", "KZ", "KG", "RU" };

        /// <summary>
        /// Keyed by enum value; only values that carry an attribute are stored, so values without
        /// one are resolved again on each call.
        /// </summary>
        private static Dictionary<Enum, string> _descriptionCache = new Dictionary<Enum, string>();

        /// <summary>
        /// Get the description attribute associated with an enum value
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>The description attribute (normally set with [Description()]</returns>
        private static string GetDescription(Enum value)
        {
            // A hit returns the stored text without any reflection.
            if (_descriptionCache.ContainsKey(value))
                return _descriptionCache[value];

            string description = value.ToString();

            // Get the list of description attributes associated with the enum value
            var attributes = value.GetType().GetField(value.ToString()).
                GetCustomAttributes(false);
            // With no attributes the enum member's own name is returned and nothing is cached.
            if (attributes.Length > 0)
            {
                description = ((DescriptionAttribute)attributes[0]).Description;
                _descriptionCache[value] = description;
            }
            else
                return value.ToString();

            return description;
        }

        /// <summary>
        /// Returns the first value, in enum order, whose non-empty description appears anywhere in
        /// the text. For example, text naming a long sewn mark matches the value described as
        /// "длинный" under SignSizeEnum. For SignSizeEnum no match gives Default; for any other
        /// enum no match gives null.
        /// </summary>
        public static object Parse<T>(this string description)
           where T : struct
        {
            object result = Enum.GetValues(typeof(T)).Cast<Enum>().FirstOrDefault(x => !string.IsNullOrEmpty(GetDescription(x)) &&
                                               description.Contains(GetDescription(x), StringComparison.InvariantCultureIgnoreCase));
            if (typeof(T) == typeof(SignSizeEnum) && result == null)
            {
                result = SignSizeEnum.Default;
            }

            return result;
        }

        /// <summary>
        /// Приводит текст к стандартному виду КИЗовского шаблонов и проверяет его на корректность
        /// </summary>
        /// <param name="kizSign"></param>
        /// <returns></returns>
        public static bool NormalizeAndValidate(ref string kizSign)
        {
            // Spaces and dots become dashes, so " ru 1a.2b " becomes "RU-1A-2B" and splits into
            // three parts. Any other count of parts, such as two dashes in a row, fails. The input
            // must not be null.
            string[] parts = kizSign.Trim().ToUpper().Replace(' ', '-').Replace('.', '-').Split('-');
            if (parts.Length != 3)
                return false;

            string countryCode = parts[0];
            string manufacturer = parts[1];
            string model = parts[2];

            ulong v;
            // Both the manufacturer and the model parts must be hex numbers of at most 16 digits,
            // because larger values overflow ulong. Empty parts also fail to parse.
            if (Countries.Contains(countryCode) &&
                ulong.TryParse(manufacturer, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v) &&
                ulong.TryParse(model, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
            {
                // The caller's string is replaced only on success. When the method returns false,
                // kizSign keeps its original value.
                kizSign = countryCode + "-" + manufacturer + "-" + model;

                return true;
            }

            return false;
        }
    }
}
