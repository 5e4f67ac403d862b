/*
 * Validates a GTIN string. It must contain only ASCII digits, have length 8, 12, 13 or 14, and end
 * with the GS1 mod-10 check digit of the preceding digits.
 */
using System.Linq;

namespace Alnotor.RFID.KIZ.IO.Helpers
{
    /// <summary>
    /// Проверка штрихкода GTIN (GTIN-8, -12, -13, -14) по контрольной цифре.
    /// </summary>
    public static class GTINHelper
    {
        public static bool IsValidGtin(string gtin)
        {
            if (string.IsNullOrEmpty(gtin) || !gtin.All(c => c >= '0' && c <= '9'))
            {
                return false;
            }

            if (gtin.Length != 8 && gtin.Length != 12 && gtin.Length != 13 && gtin.Length != 14)
            {
                return false;
            }

            return CheckDigit(gtin.Substring(0, gtin.Length - 1)) == gtin[gtin.Length - 1] - '0';
        }

        /// <summary>
        /// Контрольная цифра GS1 (mod 10): цифры справа налево с весами 3, 1, 3, ...
        /// </summary>
        private static int CheckDigit(string digits)
        {
            var sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }

            // Worked example for "4006381333931": the weighted sum of 400638133393, taken from the
            // right, is 89, and (10 - 9) % 10 = 1, which matches the last digit. The outer % 10
            // turns a sum ending in 0 into 0 rather than 10.
            return (10 - sum % 10) % 10;
        }
    }
}
