using System;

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
