/*
 * Shared constants for nomenclature sheets: the flag and sex strings, the data sheet name and
 * zero-based column positions. The export services read TABLE_DATA, COLUMN_GTIN and
 * COLUMN_DESCRIPTION from here. The column numbers differ from the private ones in
 * Gs1ExcelService_f08_0201, where size is 10 rather than 12, so the two sets aren't
 * interchangeable.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public static class NomenclatureIndexes
    {
        public const string BOOL_TRUE = "ДА";
        public const string BOOL_FALSE = "НЕТ";

        public const string SEX_MALE = "<1200000001> МУЖСКОЙ";
        public const string SEX_FEMALE = "<1200000002> ЖЕНСКИЙ";
        public const string SEX_UNKNOWN = "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";

        public const string NAME_UNDEFINED = "НЕ ОПРЕДЕЛЕНО";

        public const int COLUMN_COMMENT = 0;
        /// <summary>
        /// Static readonly rather than const, so the value is read at run time and can't be used as
        /// a switch case label.
        /// </summary>
        public static readonly int COLUMN_GTIN = 1;

        public const int COLUMN_INFORMATION_SYSTEM_ID = 2;
        public const int COLUMN_MANUFACTURER_CODE = 3;
        public const int COLUMN_PUBLICATION_DATE = 4;
        public const int COLUMN_DESCRIPTION = 5;
        public const int COLUMN_DESCRIPTION_FULL = 6;
        public const int COLUMN_BRAND = 7;
        public const int COLUMN_MANUFACTURER = 8;
        public const int COLUMN_COUNTRY = 9;
        public const int COLUMN_TNVED = 10;
        public const int COLUMN_OKP = 11;
        public const int COLUMN_SIZE = 12;
        public const int COLUMN_RAW_MATERIALS = 13;
        public const int COLUMN_FURTYPE = 14;       
        public const int COLUMN_PAINTED = 15;
        public const int COLUMN_MODEL = 16;
        public const int COLUMN_COLOR = 17;
        public const int COLUMN_SEX = 18;
        public const int COLUMN_EAC_SIGN = 19;
        /// <summary>
        /// Positions from here on are written as 20 plus an offset and run from 25 to 30, which
        /// leaves 20 to 24 without names.
        /// </summary>
        public const int COLUMN_SLEEVE_TYPE = 20+5;
        public const int COLUMN_COLLAR_TYPE = 20+6;
        public const int COLUMN_CERT_NUMBER = 20+7;
        public const int COLUMN_CERT_ISSUER = 20+8;
        public const int COLUMN_CERT_OTHER = 20+9;
        public const int COLUMN_CERT_DATE = 20+10;


        public const string TABLE_DATA = "Данные";
    }
}
