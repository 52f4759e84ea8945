using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
    public abstract partial class DynamicDataColumn
    {
        /// <summary>
        /// The kind of value the column holds, taken from its element type (a nullable column
        /// gives the kind of its underlying type). Byte arrays and other types have no kind and
        /// throw NotSupportedException.
        /// </summary>
        public DynamicDataType Type
        {
            get
            {
                Type type = Nullable.GetUnderlyingType(DataType) ?? DataType;
                if (type == typeof(TimeSpan))
                    return DynamicDataType.TimeSpan;
                if (type == typeof(Guid))
                    return DynamicDataType.Guid;

                switch (System.Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return DynamicDataType.Boolean;
                    case TypeCode.Char: return DynamicDataType.Char;
                    case TypeCode.SByte: return DynamicDataType.SByte;
                    case TypeCode.Byte: return DynamicDataType.Byte;
                    case TypeCode.Int16: return DynamicDataType.Int16;
                    case TypeCode.UInt16: return DynamicDataType.UInt16;
                    case TypeCode.Int32: return DynamicDataType.Int32;
                    case TypeCode.UInt32: return DynamicDataType.UInt32;
                    case TypeCode.Int64: return DynamicDataType.Int64;
                    case TypeCode.UInt64: return DynamicDataType.UInt64;
                    case TypeCode.Single: return DynamicDataType.Single;
                    case TypeCode.Double: return DynamicDataType.Double;
                    case TypeCode.Decimal: return DynamicDataType.Decimal;
                    case TypeCode.String: return DynamicDataType.String;
                    case TypeCode.DateTime: return DynamicDataType.DateTime;
                    default: throw new NotSupportedException(DataType.FullName);
                }
            }
        }

        /// <summary>
        /// Whether an empty cell means NULL: the Nullable* columns (value types wrapped in
        /// Nullable and the nullable string column).
        /// </summary>
        public bool IsNullable => Nullable.GetUnderlyingType(DataType) != null || this is NullableStringDynamicDataColumn;

        /// <summary>
        /// Whether each cell holds an array of values; a byte array is one binary value, not an
        /// array column.
        /// </summary>
        public bool IsArray => DataType.IsArray && DataType != typeof(byte[]);

        /// <summary>
        /// The value of the row as a byte (a byte column; a null value gives 0).
        /// </summary>
        public byte GetByteValue(int row) => Convert.ToByte(GetWrappedValue(row));

        /// <summary>
        /// Typed reads for callers that pass the row index by reference.
        /// </summary>
        public byte GetByteValue(ref int row) => GetByteValue(row);

        public DateTime GetDateTimeValue(ref int row) => GetDateTimeValue(row);

        public Guid GetGuidValue(ref int row) => GetGuidValue(row);

        public string GetStringValue(ref int row) => GetStringValue(row);
    }

    public abstract partial class DynamicDataColumn<T>
    {
        /// <summary>
        /// The value of the row, for callers that pass the row index by reference.
        /// </summary>
        public T GetValue(ref int row) => GetValue(row);

        /// <summary>
        /// Sets the value of the row, for callers that pass the row index by reference.
        /// </summary>
        public void SetValue(ref int row, T value) => SetValue(row, value);

        /// <summary>
        /// The values of count rows starting at offset, in row order.
        /// </summary>
        public List<T> GetValues(int offset, int count)
        {
            var values = new List<T>(count);
            for (int row = offset; row < offset + count; row++)
                values.Add(GetValue(row));

            return values;
        }
    }

    public partial class ByteArrayDynamicDataColumn
    {
        /// <summary>
        /// The values of the first count rows, in row order.
        /// </summary>
        public List<byte[]> GetValues(int count) => GetValues(0, count);
    }
}
