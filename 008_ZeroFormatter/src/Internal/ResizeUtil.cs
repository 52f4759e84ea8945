/*
 * Grows byte buffers taken from the ArrayBuffers<byte> pool, refusing to load at all on big-endian
 * hosts. EnsureCapacity works out the length a write needs and picks a growth size, then hands off
 * to FastResize. FastResize rents the new array, copies the old contents across and returns the
 * old array to the pool.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers;

namespace ZeroFormatter.Internal
{
    public static class ResizeUtil
    {
        public const double VariableCoeff = 1.2;
        
        static ResizeUtil()
        {
            if (!BitConverter.IsLittleEndian)
            {
                throw new Exception("Currently ZeroFormatter only supports Little-Endian environments. \r\nIf you need supports, please report your envitonments to https://issues.example/ZeroFormatter/issues");
            }
        }

        public static void EnsureCapacity(ref byte[] bytes, int offset, int appendLength)
        {
            int newLength = offset + appendLength;
            // If offset plus appendLength overflows int, the sum wraps negative (offset
            // int.MaxValue plus 1), so the request is capped at the deserialize maximum.
            if (newLength < 0)
            {
                newLength = ZeroFormatterSerializer.MaximumLengthOfDeserialize;
            }

            if (bytes == null)
            {
                bytes = ArrayBuffers<byte>.RentCheck(newLength);
                return;
            }

            else if (newLength > bytes.Length)
            {
                int newSize = newLength;
                // Small buffers jump straight to 256 bytes, and larger ones at least double. For a
                // 300-byte array, a need of 400 gives 600, while a need of 700 gives 700.
                if (newSize < 256)
                {
                    newSize = 256;
                    FastResize(ref bytes, newSize);
                    return;
                }
                else if (newSize < bytes.Length * 2)
                {
                    newSize = bytes.Length * 2;
                }
                FastResize(ref bytes, newSize);
            }
        }

        public static void FastResize(ref byte[] array, int newSize)
        {
            if (newSize < 0) throw new ArgumentOutOfRangeException("newSize");
            byte[] oldArray = array;
            if (oldArray == null)
            {
                array = ArrayBuffers<byte>.RentCheck(newSize);
                return;
            }
            if (oldArray.Length != newSize)
            {
                byte[] newArray = ArrayBuffers<byte>.RentCheck(newSize);
                // Copies only the shorter of the two lengths, so a smaller newSize truncates the
                // data.
                Buffer.BlockCopy(oldArray, 0, newArray, 0, (oldArray.Length > newSize) ? newSize : oldArray.Length);
                // After this the old array belongs to the pool again, so callers must drop any
                // reference to it.
                ArrayBuffers<byte>.ReturnCheck(oldArray, false);
                array = newArray;
            }
        }
    }
}
