/*
 * Inclusive range test: 5.Between(1, 5) is true, and 6.Between(1, 5) is false.
 */
using System;

namespace ZalviTor.Utils.Extensions
{
    public static class RangeExtensions
    {
        public static bool Between<T>(this T actual, T lower, T upper) where T : IComparable<T>
        {
            return actual.CompareTo(lower) >= 0 && actual.CompareTo(upper) <= 0;
        }
    }
}
