using System;
using System.Text;

namespace Alnotor.Core.Helpers
{
    /// <summary>
    /// Перевод шестнадцатеричного текста в двоичный ("0101...") и обратно, по 4 бита на цифру.
    /// </summary>
    public static class HEXHelper
    {
        /// <summary>
        /// "3074" -> "0011000001110100".
        /// </summary>
        public static string HexToBinaryString(this string hex)
        {
            var result = new StringBuilder(hex.Length * 4);
            foreach (char c in hex)
                result.Append(Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'));
            return result.ToString();
        }

        /// <summary>
        /// "0011000001110100" -> "3074". Длина дополняется нулями слева до кратной 4.
        /// </summary>
        public static string BinaryStringToHex(string bits)
        {
            bits = bits.PadLeft((bits.Length + 3) / 4 * 4, '0');
            var result = new StringBuilder(bits.Length / 4);
            for (int i = 0; i < bits.Length; i += 4)
                result.Append(Convert.ToInt32(bits.Substring(i, 4), 2).ToString("X"));
            return result.ToString();
        }
    }
}
