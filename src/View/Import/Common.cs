/*
 * Holds the spreadsheet column positions, cell text values and helpers used when importing the
 * product catalogue. Positions that are the same in both template layouts are constants. Positions
 * that differ are static properties that pick a number from the Gs1Template_f08_0201_Use setting
 * each time they are read. GetString and GetDateTime read typed values from a DataRow by those
 * positions, the regex constants match number formats in cell text, and EngToRus maps Latin
 * capitals to look-alike Cyrillic ones.
 */
namespace Alnotor.RFID.KIZ.WPF.View.Import
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Alnotor.Core;
    using Alnotor.RFID.KIZ.WPF.Helpers;

    /// <summary>
    /// Every column number is a zero-based DataRow column index. An index beyond the row's columns
    /// makes the indexer in GetString and GetDateTime throw.
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// This value and COLUMN_FURTYPE_F08_0201_OLD (19) are also the old-layout values of
        /// COLUMN_MODEL and COLUMN_COLOR, so changing either constant moves those columns too.
        /// </summary>
        public const int COLUMN_FURTYPE_ANOTHER = 18;
        public const int COLUMN_CERT_TYPE = 25;
        public const string BOOL_TRUE = "ДА";
        public const string BOOL_FALSE = "НЕТ";
        public const string SEX_MALE = "<1200000001> МУЖСКОЙ";
        public const string SEX_FEMALE = "<1200000002> ЖЕНСКИЙ";
        public const string SEX_UNKNOWN = "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";
        public const string NAME_UNDEFINED = "НЕ ОПРЕДЕЛЕНО";
        /// <summary>
        /// Columns 0 to 11 sit at the same index in both layouts.
        /// </summary>
        public const int COLUMN_STATUS = 0;
        public const int COLUMN_OST = 1;
        public const int COLUMN_COMMENT = 2;
        public const int COLUMN_GTIN = 3;
        public const int COLUMN_INFORMATION_SYSTEM_ID = 4;
        public const int COLUMN_MANUFACTURER_CODE = 5;
        public const int COLUMN_PUBLICATION_DATE = 6;
        public const int COLUMN_DESCRIPTION_FULL = 7;
        public const int COLUMN_DESCRIPTION = 8;
        public const int COLUMN_BRAND = 9;
        public const int COLUMN_MANUFACTURER = 10;
        public const int COLUMN_COUNTRY = 11;
        public const int COLUMN_FURTYPE = 16;
        public const int COLUMN_FURTYPE_F08_0201_OLD = 19;
        public const int COLUMN_SLEEVE_TYPE = 27;
        public const int COLUMN_COLLAR_TYPE = 28;
        /// <summary>
        /// Within each group, each later pattern requires less of the leading prefix. Because the
        /// patterns are unanchored, REGEX13 matches any text that REGEX11 or REGEX12 matches, and
        /// REGEX26 matches any text that REGEX21 to REGEX25 match.
        /// </summary>
        public const string REGEX11 = "(ТС\\sRU\\sС-..\\.....\\.[АВ]\\.\\d{5})";
        public const string REGEX12 = "(RU\\sС-..\\.....\\.[АВ]\\.\\d{5})";
        public const string REGEX13 = "(С-..\\.....\\.[АВ]\\.\\d{5})";
        public const string REGEX21 = "(ТС\\s[N№]\\sRU\\sД-..\\.....\\..\\.\\d{5})";
        public const string REGEX22 = "(ТС\\s[N№]RU\\sД-..\\.....\\..\\.\\d{5})";
        public const string REGEX23 = "([N№]RU\\sД-..\\.....\\..\\.\\d{5})";
        public const string REGEX24 = "([N№]\\sRU\\sД-..\\.....\\..\\.\\d{5})";
        public const string REGEX25 = "(RU\\sД-..\\.....\\..\\.\\d{5})";
        public const string REGEX26 = "(Д-..\\.....\\..\\.\\d{5})";
        /// <summary>
        /// Unlike REGEX13, these two patterns require that the last two of the four characters
        /// after the first dot are digits. They also accept any single character before the final
        /// five digits.
        /// </summary>
        public const string REGEX31 = "(C-..\\...\\d\\d\\..\\.\\d{5})";
        public const string REGEX41 = "(Д-..\\...\\d\\d\\..\\.\\d{5})";
        /// <summary>
        /// Filled once by the static constructor and returned as the same instance by EngToRus.
        /// </summary>
        private static readonly Dictionary<char, char> _dictEngToRus;

        /// <summary>
        /// TNVED is read from column 17 in the f08_0201 layout and from column 12 otherwise. The
        /// setting is read on every access, so switching it changes every later lookup without a
        /// restart.
        /// </summary>
        public static int COLUMN_TNVED
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 17 : 12;
            }
        }

        /// <summary>
        /// The layouts overlap: with the setting on, size is column 12, which is the index the
        /// other layout uses for TNVED.
        /// </summary>
        public static int COLUMN_SIZE
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 12 : 14;
            }
        }

        /// <summary>
        /// Does not depend on the setting, unlike the neighbouring properties.
        /// </summary>
        public static int COLUMN_SIZE_F08_0201_OLD
        {
            get
            {
                return 13;
            }
        }

        public static int COLUMN_PAINTED
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 20 : 17;
            }
        }

        public static int COLUMN_MODEL
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 21 : COLUMN_FURTYPE_ANOTHER;
            }
        }

        public static int COLUMN_COLOR
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 22 : COLUMN_FURTYPE_F08_0201_OLD;
            }
        }

        public static int COLUMN_SEX
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 23 : 20;
            }
        }

        public static int COLUMN_CERT_NUMBER
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 24 : 29;
            }
        }

        public static int COLUMN_CERT_ISSUER
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 26 : 30;
            }
        }

        /// <summary>
        /// In the f08_0201 layout this property and COLUMN_CERT_DATE reuse COLUMN_SLEEVE_TYPE (27)
        /// and COLUMN_COLLAR_TYPE (28), so each of those cells is read under two names.
        /// </summary>
        public static int COLUMN_CERT_OTHER
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? COLUMN_SLEEVE_TYPE : 31;
            }
        }

        public static int COLUMN_CERT_DATE
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? COLUMN_COLLAR_TYPE : 32;
            }
        }

        /// <summary>
        /// This is the highest index among the layout-dependent columns: 29 with the setting on, 33
        /// with it off.
        /// </summary>
        public static int COLUMN_PROCESS_RESULT
        {
            get
            {
                return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use ? 29 : 33;
            }
        }

        /// <summary>
        /// Every call returns the same dictionary, so an entry a caller adds or removes is seen by
        /// all later users.
        /// </summary>
        public static Dictionary<char, char> EngToRus
        {
            get
            {
                return Common._dictEngToRus;
            }
        }

        /// <summary>
        /// An empty cell (DBNull) gives null rather than an empty string.
        /// </summary>
        public static string GetString(DataRow row, int nColumn)
        {
            object result = row[nColumn];
            if (result is DBNull)
            {
                return null;
            }
            // A string cell is returned as stored, with surrounding spaces kept. Only non-string
            // values are trimmed after ToString, so a numeric cell holding 42 yields "42".
            if (result is string)
            {
                return (string)result;
            }
            return result.ToString().Trim();
        }

        /// <summary>
        /// Returns null for an empty cell and for any value that is neither a DateTime nor a
        /// parsable string, so a caller cannot tell a blank cell from an unreadable one.
        /// </summary>
        public static DateTime? GetDateTime(DataRow row, int nColumn)
        {
            object result = row[nColumn];
            if (result is DBNull)
            {
                return null;
            }
            if (result is DateTime)
            {
                return new DateTime?((DateTime)result);
            }
            DateTime value;
            // TryParse uses the current culture, so the accepted day and month order follows the
            // machine's settings. A numeric cell is not a string and falls through to null.
            if (result is string && DateTime.TryParse((string)result, out value))
            {
                return new DateTime?(value);
            }
            return null;
        }

        /// <summary>
        /// Runs before the first access to a non-const static member such as EngToRus. Const fields
        /// are compiled into callers and do not trigger it.
        /// </summary>
        static Common()
        {
            _dictEngToRus = new Dictionary<char, char> { { 'E', 'Е' }, { 'T', 'Т' }, { 'O', 'О'}, { 'P', 'Р' }, { 'A', 'А' }, 
                { 'H', 'Н' }, { 'K', 'К' }, { 'X', 'Х' }, { 'C', 'С' }, { 'B', 'В' }, { 'M', 'М' } };
        }
    }
}
