/*
 * Wraps a byte count that is never negative. Every instance, including the results of +, goes
 * through the checking constructor. Instances compare by Value alone.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem
{
    /// <summary>
    /// Size in bytes. Sizes add up with + and compare with the relational operators.
    /// </summary>
    public class ByteCount : IComparable<ByteCount>
    {
        public ByteCount()
            : this(0) { }

        public ByteCount(long value)
        {
            // Zero is allowed, and the parameterless constructor uses it. Only negative counts are
            // rejected.
            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(value));

            Value = value;
        }

        public long Value { get; }

        /// <summary>
        /// Number of bytes the text takes in the given encoding.
        /// </summary>
        public static ByteCount GetTextLength(string text, Encoding encoding)
        {
            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            // Null or empty text gives 0 without consulting the encoding. For example, "abc" is 3
            // bytes in UTF-8, and "é" is 2.
            return new ByteCount(string.IsNullOrEmpty(text) ? 0 : encoding.GetByteCount(text));
        }

        public int CompareTo(ByteCount other)
        {
            // Any instance sorts after null.
            return other is null ? 1 : Value.CompareTo(other.Value);
        }

        public override bool Equals(object obj)
        {
            // Equality looks only at Value, so an instance of a derived type with the same value
            // counts as equal.
            return obj is ByteCount other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static ByteCount operator +(ByteCount left, ByteCount right)
        {
            // The sum is built through the constructor, so it is checked again like any new count.
            return new ByteCount(left.Value + right.Value);
        }

        public static bool operator >(ByteCount left, ByteCount right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <(ByteCount left, ByteCount right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >=(ByteCount left, ByteCount right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static bool operator <=(ByteCount left, ByteCount right)
        {
            return left.CompareTo(right) <= 0;
        }
    }
}
