using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Checks on strings, collections and exceptions.
    /// </summary>
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNotNullOrEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Message of the innermost exception: the one that tells what really went wrong.
        /// </summary>
        public static string GetLastMessage(this Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex.Message;
        }
    }
}
