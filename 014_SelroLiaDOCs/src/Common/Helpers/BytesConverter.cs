using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Values laid out as bytes one after another, each as BitConverter gives it (machine byte
    /// order), e.g. the file ids a file auth token signs.
    /// </summary>
    public static class BytesConverter
    {
        /// <summary>
        /// Four bytes per value, in the array's order.
        /// </summary>
        public static byte[] Get(int[] values)
        {
            var result = new byte[values.Length * sizeof(int)];
            Buffer.BlockCopy(values, 0, result, 0, result.Length);
            return result;
        }

        public static byte[] Get(int value) => BitConverter.GetBytes(value);

        public static byte[] Get(IReadOnlyList<int> values) => Get(values.ToArray());

        /// <summary>
        /// Eight bytes per value, in the list's order.
        /// </summary>
        public static byte[] Get(IReadOnlyList<long> values)
        {
            var result = new byte[values.Count * sizeof(long)];
            for (int i = 0; i < values.Count; i++)
                BitConverter.GetBytes(values[i]).CopyTo(result, i * sizeof(long));
            return result;
        }

        public static int ReadInt32(ref byte[] buffer, int offset) => BitConverter.ToInt32(buffer, offset);

        /// <summary>
        /// count values of four bytes each, from offset on.
        /// </summary>
        public static int[] ReadInt32Array(ref byte[] buffer, int count, int offset)
        {
            var result = new int[count];
            Buffer.BlockCopy(buffer, offset, result, 0, count * sizeof(int));
            return result;
        }

        /// <summary>
        /// count values of eight bytes each, from offset on.
        /// </summary>
        public static long[] ReadInt64Array(ref byte[] buffer, int count, int offset)
        {
            var result = new long[count];
            Buffer.BlockCopy(buffer, offset, result, 0, count * sizeof(long));
            return result;
        }

        /// <summary>
        /// Eight bytes per pair: the first value, then the second.
        /// </summary>
        public static byte[] Get((int, int)[] values)
        {
            var result = new byte[values.Length * 2 * sizeof(int)];
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i].Item1).CopyTo(result, i * 2 * sizeof(int));
                BitConverter.GetBytes(values[i].Item2).CopyTo(result, (i * 2 + 1) * sizeof(int));
            }

            return result;
        }
    }
}
