using System;

namespace Alnotor
{
    /// <summary>
    /// Сравнение строк без учёта регистра.
    /// </summary>
    public static class IgnoreCaseExtensions
    {
        /// <summary>
        /// Равны ли строки без учёта регистра; две null равны.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Содержит ли строка часть без учёта регистра; для null - false.
        /// </summary>
        public static bool ContainsIgnoreCase(this string value, string part)
        {
            return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Содержит ли строка часть при заданном сравнении.
        /// </summary>
        public static bool Contains(this string value, string part, StringComparison comparison)
        {
            return value.IndexOf(part, comparison) >= 0;
        }
    }
}
