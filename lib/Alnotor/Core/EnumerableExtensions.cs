/*
 * IsEmpty is true when the sequence yields no element; Any stops at the first one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Core
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
