using System;
using System.Buffers;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Shared pool of arrays for copy loops and transfer buffers. Rent may hand out an array
    /// longer than asked for; callers use the length they asked for and give the array back
    /// with Return once done.
    /// </summary>
    public static class ArrayBuffers<T>
    {
        public static T[] Rent( int minimumLength )
        {
            return ArrayPool<T>.Shared.Rent(minimumLength);
        }

        public static void Return( T[] array, bool clearArray = false )
        {
            ArrayPool<T>.Shared.Return(array, clearArray);
        }

        /// <summary>
        /// As Rent, but a length of zero or less gives an empty array instead of a pooled one.
        /// </summary>
        public static T[] RentCheck( int minimumLength )
        {
            return minimumLength <= 0 ? Array.Empty<T>() : Rent(minimumLength);
        }

        /// <summary>
        /// As Return, but a null or empty array (one RentCheck did not take from the pool) is
        /// ignored.
        /// </summary>
        public static void ReturnCheck( T[] array, bool clearArray = false )
        {
            if ( array == null || array.Length == 0 )
                return;

            Return(array, clearArray);
        }

        /// <summary>
        /// Gives back the array under a segment built on a rented buffer.
        /// </summary>
        public static void ReturnSegment( ArraySegment<T> segment, bool clearArray = false )
        {
            ReturnCheck(segment.Array, clearArray);
        }
    }
}
