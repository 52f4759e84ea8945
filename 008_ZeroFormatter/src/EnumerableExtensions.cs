/*
 * Returns a new array holding the given value followed by every element of the source, which stays
 * unchanged.
 */
using System;

namespace ZeroFormatter
{
    internal static class EnumerableExtensions
    {
        public static T[] StartsWith<T>(this T[] array, T firstValue)
        {
            T[] newArray = new T[array.Length + 1];
            newArray[0] = firstValue;
            Array.Copy(array, 0, newArray, 1, array.Length);
            return newArray;
        }
    }
}
