using System;
using System.Globalization;
using Alnotor.Core.Helpers;

namespace Alnotor.RFID.GS1
{
    /// <summary>
    /// Содержимое EPC-банка метки. Схему SGTIN-96 (заголовок 0x30) разбирает и собирает
    /// <see cref="Sgtin"/> по GS1 EPC Tag Data Standard; прочие схемы хранятся как есть.
    /// </summary>
    public class Epc
    {
        protected Epc(string hex)
        {
            BinaryString = hex.ToUpperInvariant();
        }

        /// <summary>
        /// EPC в шестнадцатеричном виде, как он записан в метку.
        /// </summary>
        public string BinaryString { get; }

        public override string ToString() => BinaryString;

        /// <summary>
        /// Разбирает EPC из шестнадцатеричного текста. SGTIN-96 даёт <see cref="Sgtin"/>,
        /// остальное (и SGTIN с ошибкой в полях) - простой <see cref="Epc"/>.
        /// </summary>
        public static Epc Decode(string hex)
        {
            string bits = hex.HexToBinaryString();
            return Sgtin.TryDecode(hex, bits) ?? new Epc(hex);
        }

        /// <summary>
        /// Собирает SGTIN-96 из GTIN (8-14 цифр, с контрольной) и серийного номера (до 38 бит).
        /// </summary>
        public static Epc FromSGTIN(byte filter, string gtin, ulong serial)
        {
            return Sgtin.Create(filter, Sgtin.DefaultCompanyPrefixLength, gtin, serial);
        }

        /// <summary>
        /// SGTIN-96: заголовок 8 бит (0x30), фильтр 3, партиция 3, префикс компании и
        /// номер товара вместе 44 бита (деление по таблице партиций), серийный номер 38.
        /// </summary>
        public class Sgtin : Epc
        {
            public const byte Header = 0x30;

            /// <summary>
            /// По GTIN длину префикса компании не узнать, а от неё зависит только деление бит
            /// (GTIN при разборе получается тот же). Берём 7 цифр, как у префиксов GS1 RUS.
            /// </summary>
            internal const int DefaultCompanyPrefixLength = 7;

            const int SerialBits = 38;

            /// <summary>
            /// Таблица партиций: число бит префикса компании для партиций 0..6. Цифр в префиксе
            /// 12 - партиция, в номере товара (с индикатором) 13 - цифр префикса; бит номера
            /// товара 44 - бит префикса.
            /// </summary>
            static readonly int[] CompanyPrefixBits = { 40, 37, 34, 30, 27, 24, 20 };

            Sgtin(string hex, byte filter, string companyPrefix, string itemReference, ulong serial)
                : base(hex)
            {
                Filter = filter;
                CompanyPrefix = companyPrefix;
                ItemReference = itemReference;
                Serial = serial;
            }

            public byte Filter { get; }

            /// <summary>
            /// Префикс компании GS1 (6-12 цифр).
            /// </summary>
            public string CompanyPrefix { get; }

            /// <summary>
            /// Индикатор и номер товара (13 - длина префикса цифр).
            /// </summary>
            public string ItemReference { get; }

            public ulong Serial { get; }

            /// <summary>
            /// GTIN-14: индикатор, префикс компании, номер товара и контрольная цифра.
            /// </summary>
            string Gtin14
            {
                get
                {
                    string body = ItemReference.Substring(0, 1) + CompanyPrefix + ItemReference.Substring(1);
                    return body + CheckDigit(body);
                }
            }

            /// <summary>
            /// GTIN товара: 13 цифр (GTIN-14 без ведущего нуля), при ненулевом индикаторе - все 14.
            /// </summary>
            public string EAN13
            {
                get
                {
                    string gtin14 = Gtin14;
                    return gtin14[0] == '0' ? gtin14.Substring(1) : gtin14;
                }
            }

            internal static Sgtin Create(byte filter, int companyPrefixLength, string gtin, ulong serial)
            {
                string gtin14 = gtin.PadLeft(14, '0');
                string companyPrefix = gtin14.Substring(1, companyPrefixLength);
                string itemReference = gtin14.Substring(0, 1) + gtin14.Substring(1 + companyPrefixLength, 12 - companyPrefixLength);
                return Create(filter, companyPrefix, itemReference, serial);
            }

            /// <summary>
            /// Собирает метку из полей URI. Партиция следует из длины префикса компании.
            /// </summary>
            internal static Sgtin Create(byte filter, string companyPrefix, string itemReference, ulong serial)
            {
                int partition = 12 - companyPrefix.Length;
                if (partition < 0 || partition > 6 || itemReference.Length != 13 - companyPrefix.Length)
                    throw new ArgumentException("Длина префикса компании и номера товара не по таблице партиций SGTIN-96");
                if (filter > 7)
                    throw new ArgumentOutOfRangeException(nameof(filter));
                if (serial >= 1UL << SerialBits)
                    throw new ArgumentOutOfRangeException(nameof(serial), "Серийный номер SGTIN-96 не больше 38 бит");

                int prefixBits = CompanyPrefixBits[partition];
                string bits = Bits(Header, 8)
                              + Bits(filter, 3)
                              + Bits((ulong)partition, 3)
                              + Bits(ulong.Parse(companyPrefix, NumberStyles.None, CultureInfo.InvariantCulture), prefixBits)
                              + Bits(ulong.Parse(itemReference, NumberStyles.None, CultureInfo.InvariantCulture), 44 - prefixBits)
                              + Bits(serial, SerialBits);
                return new Sgtin(HEXHelper.BinaryStringToHex(bits), filter, companyPrefix, itemReference, serial);
            }

            /// <summary>
            /// Разбирает первые 96 бит; null, если это не SGTIN-96 или поля не по стандарту.
            /// </summary>
            internal static Sgtin TryDecode(string hex, string bits)
            {
                if (bits.Length < 96 || Value(bits, 0, 8) != Header)
                    return null;

                byte filter = (byte)Value(bits, 8, 3);
                int partition = (int)Value(bits, 11, 3);
                if (partition > 6)
                    return null;

                int prefixBits = CompanyPrefixBits[partition];
                int prefixDigits = 12 - partition;
                ulong companyPrefix = Value(bits, 14, prefixBits);
                ulong itemReference = Value(bits, 14 + prefixBits, 44 - prefixBits);
                string prefixText = companyPrefix.ToString(CultureInfo.InvariantCulture);
                string itemText = itemReference.ToString(CultureInfo.InvariantCulture);
                if (prefixText.Length > prefixDigits || itemText.Length > 13 - prefixDigits)
                    return null;

                return new Sgtin(hex, filter, prefixText.PadLeft(prefixDigits, '0'),
                    itemText.PadLeft(13 - prefixDigits, '0'), Value(bits, 58, SerialBits));
            }

            /// <summary>
            /// Контрольная цифра GS1: веса 3 и 1 поочерёдно, начиная с 3 у последней цифры.
            /// </summary>
            static char CheckDigit(string digits)
            {
                int sum = 0;
                for (int i = 0; i < digits.Length; i++)
                {
                    int digit = digits[digits.Length - 1 - i] - '0';
                    sum += i % 2 == 0 ? digit * 3 : digit;
                }
                return (char)('0' + (10 - sum % 10) % 10);
            }

            static string Bits(ulong value, int count) => Convert.ToString((long)value, 2).PadLeft(count, '0');

            static ulong Value(string bits, int start, int count) => Convert.ToUInt64(bits.Substring(start, count), 2);
        }
    }
}
