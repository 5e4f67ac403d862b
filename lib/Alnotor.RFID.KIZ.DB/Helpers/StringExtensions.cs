using System;
using System.Text.RegularExpressions;

namespace Alnotor.RFID.KIZ.DB.Helpers
{
    public static class StringExtensions
    {
        private static readonly Regex Spaces = new Regex(@"\s+");

        /// <summary>
        /// Replaces every run of white space with one space, e.g. "Шуба  из\tнорки" gives
        /// "Шуба из норки". Null stays null.
        /// </summary>
        public static string TrimSpaces(this string s)
        {
            return s == null ? null : Spaces.Replace(s, " ");
        }

        /// <summary>
        /// Compares two strings taking null and an empty string as the same.
        /// </summary>
        public static bool EqualsNullOrEmpty(this string s, string other)
        {
            return string.Equals(s ?? string.Empty, other ?? string.Empty, StringComparison.Ordinal);
        }
    }
}
