/*
 * Defines typed column classes for a dynamic table and their abstract base, DynamicDataColumn,
 * which holds the shared storage helpers. Each column keeps its values in a per-row list that can
 * be shorter than the table. SetValueCore pads that list with a fallback value when writing past
 * its end. CleanBottom trims trailing fallback entries, and SetFallbackValue turns a repeated tail
 * into the fallback value. Optimize runs trimming, fallback optimization and empty-list release in
 * that order. Create picks a concrete column from a CLR type and a nullable flag, and
 * GetKnownTypes lists the concrete classes so polymorphic DataContract serialization can resolve
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Column of non-nullable bool values; the typed and string accessors read each row through the
    /// generic base's GetValue.
    /// </summary>
    [DataContract]
    public class BooleanDynamicDataColumn : StructDynamicDataColumn<bool>
    {
        public BooleanDynamicDataColumn(string name) : base(name)
        {
        }

        public BooleanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Boolean;

        /// <summary>
        /// Overrides the base accessor, which throws NotSupportedException, so GetBooleanValue
        /// works on this column type.
        /// </summary>
        public sealed override bool GetBooleanValue(in int row)
        {
            return GetValue(row);
        }

        /// <summary>
        /// Formats the stored bool with bool.ToString, which gives "True" or "False".
        /// </summary>
        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row).ToString();
        }

        /// <summary>
        /// Factory hook for the generic base: returns an empty column of the same concrete type and
        /// name, presized to rowCapacity.
        /// </summary>
        protected sealed override DynamicDataColumn<bool> CopyInstance(int rowCapacity)
        {
            return new BooleanDynamicDataColumn(Name, rowCapacity);
        }

        /// <summary>
        /// A non-nullable column's non-nullable counterpart is its own type.
        /// </summary>
        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new BooleanDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of bool? values; it does not override GetBooleanValue, so that accessor still throws
    /// NotSupportedException from the base.
    /// </summary>
    [DataContract]
    public class NullableBooleanDynamicDataColumn : NullableStructDynamicDataColumn<bool>
    {
        public NullableBooleanDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableBooleanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Boolean;

        /// <summary>
        /// The null-conditional call returns a null string, not an empty one, for a row holding
        /// null.
        /// </summary>
        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row)?.ToString();
        }

        protected sealed override DynamicDataColumn<bool?> CopyInstance(int rowCapacity)
        {
            return new NullableBooleanDynamicDataColumn(Name, rowCapacity);
        }

        /// <summary>
        /// Maps the nullable column to the plain BooleanDynamicDataColumn, with the same name and
        /// capacity.
        /// </summary>
        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new BooleanDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of non-nullable byte values, exposed through GetByteValue and GetStringValue.
    /// </summary>
    [DataContract]
    public class ByteDynamicDataColumn : StructDynamicDataColumn<byte>
    {
        public ByteDynamicDataColumn(string name) : base(name)
        {
        }

        public ByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Byte;

        public sealed override byte GetByteValue(in int row)
        {
            // Passes the row by readonly reference, matching the in parameter of GetValue.
            return GetValue(in row);
        }

        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row).ToString();
        }

        protected sealed override DynamicDataColumn<byte> CopyInstance(int rowCapacity)
        {
            return new ByteDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new ByteDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of byte? values; like the other nullable columns shown here, it offers only the
    /// string accessor and relies on the base for the rest.
    /// </summary>
    [DataContract]
    public class NullableByteDynamicDataColumn : NullableStructDynamicDataColumn<byte>
    {
        public NullableByteDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Byte;

        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row)?.ToString();
        }

        protected sealed override DynamicDataColumn<byte?> CopyInstance(int rowCapacity)
        {
            return new NullableByteDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            // Dropping nullability yields the plain ByteDynamicDataColumn.
            return new ByteDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column holding one byte array reference per row; null is its only default value, so an empty
    /// array counts as a real value.
    /// </summary>
    [DataContract]
    public class ByteArrayDynamicDataColumn : DynamicDataColumn<byte[]>
    {
        public ByteArrayDynamicDataColumn(string name) : base(name)
        {
        }

        public ByteArrayDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        /// <summary>
        /// Reports the same DynamicDataType as ByteDynamicDataColumn; the IsArray override is what
        /// tells the two apart.
        /// </summary>
        public override DynamicDataType Type => DynamicDataType.Byte;

        public override bool IsArray => true;

        /// <summary>
        /// Returns exactly count entries: stored rows first, padded with null past the stored list,
        /// or truncated when the list is longer. For example, with 3 stored rows, count 5 gives the
        /// 3 arrays plus 2 nulls, and count 2 gives the first two arrays.
        /// </summary>
        public sealed override List<byte[]> GetValues(int count)
        {
            // A negative count throws ArgumentException, with the parameter name as its message.
            if (count < 0)
                throw new ArgumentException(nameof(count));

            // A null row list means nothing is stored, so every requested row reads as null.
            if (RowValues == null)
            {
                var result = new List<byte[]>(count);
                for (int r = 0; r < count; r++)
                    result.Add(null);

                return result;
            }

            var rowCount = RowValues.Count;
            if (count == rowCount)
            {
                // Returns a new list, so later changes by the caller don't alter the column's
                // storage, although the arrays themselves are shared.
                return RowValues.ToList();
            }
            else if (count > rowCount)
            {
                var result = new List<byte[]>(count);
                result.AddRange(RowValues);
                for (int r = rowCount; r < count; r++)
                {
                    result.Add(null);
                }

                return result;
            }
            else
            {
                var result = new List<byte[]>(count);
                for (int r = 0; r < count; r++)
                    result.Add(RowValues[r]);

                return result;
            }
        }

        /// <summary>
        /// Returns count entries starting at row offset, using null for any index past the stored
        /// rows. For example, with rowCount 3, offset 1 and count 5, it yields rows 1 and 2
        /// followed by three nulls.
        /// </summary>
        public sealed override List<byte[]> GetValues(int offset, int count)
        {
            if (offset < 0)
                throw new ArgumentException(nameof(offset));

            if (count < 0)
                throw new ArgumentException(nameof(count));

            var result = new List<byte[]>(count);
            if (RowValues == null)
            {
                for (int r = offset; r < offset + count; r++)
                {
                    result.Add(null);
                }
            }
            else
            {
                var rowCount = RowValues.Count;
                // In this branch and the final else, each index is range-checked on its own, so a
                // window that runs past the stored list still yields count entries.
                if (count == rowCount)
                {
                    for (int r = offset; r < offset + count; r++)
                    {
                        result.Add(r < rowCount ? RowValues[r] : null);
                    }
                }
                else if (count > rowCount)
                {
                    // Copies the stored rows that fall inside the window; this loop does nothing
                    // when offset is at or past rowCount.
                    for (int r = offset; r < rowCount; r++)
                    {
                        result.Add(RowValues[r]);
                    }

                    // Padding starts where real rows end, or at offset if the window starts beyond
                    // them. For example, offset 4, rowCount 3 and count 5 give nulls for indexes 4
                    // through 8, five entries in all.
                    for (int r = Math.Max(rowCount, offset); r < offset + count; r++)
                    {
                        result.Add(null);
                    }
                }
                else
                {
                    for (int r = offset; r < offset + count; r++)
                    {
                        result.Add(r < rowCount ? RowValues[r] : null);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collecting distinct values into a hash set is not supported for byte arrays; any call
        /// throws NotSupportedException.
        /// </summary>
        public override void AppendValues(HashSet<byte[]> collection, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the fixed text "byte[]" for every row and does not render the array contents.
        /// </summary>
        public sealed override string GetStringValue(in int row)
        {
            return "byte[]";
        }

        public sealed override byte[] GetByteArrayValue(in int row)
        {
            return GetValue(row);
        }

        internal sealed override void CleanBottom()
        {
            // Trims trailing null rows. Object.Equals with a null fallback matches only null
            // entries, so empty arrays are kept.
            CleanBottom(RowValues, SetRows, null, Object.Equals);
        }

        protected sealed override bool IsDefault(byte[] value)
        {
            // Only a null reference counts as default; a zero-length array is stored as a real
            // value.
            return value == null;
        }

        protected sealed override DynamicDataColumn<byte[]> CopyInstance(int rowCapacity)
        {
            return new ByteArrayDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new ByteArrayDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of non-nullable char values; it has no typed char accessor, only GetStringValue.
    /// </summary>
    [DataContract]
    public class CharDynamicDataColumn : StructDynamicDataColumn<char>
    {
        public CharDynamicDataColumn(string name) : base(name)
        {
        }

        public CharDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Char;

        public sealed override string GetStringValue(in int row)
        {
            // char.ToString yields a one-character string.
            return GetValue(row).ToString();
        }

        protected sealed override DynamicDataColumn<char> CopyInstance(int rowCapacity)
        {
            return new CharDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new CharDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of char? values; a null row formats as a null string.
    /// </summary>
    [DataContract]
    public class NullableCharDynamicDataColumn : NullableStructDynamicDataColumn<char>
    {
        public NullableCharDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableCharDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Char;

        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row)?.ToString();
        }

        protected sealed override DynamicDataColumn<char?> CopyInstance(int rowCapacity)
        {
            return new NullableCharDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new CharDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of non-nullable DateTime values, with a typed accessor that overrides the throwing
    /// base version.
    /// </summary>
    [DataContract]
    public class DateTimeDynamicDataColumn : StructDynamicDataColumn<DateTime>
    {
        public DateTimeDynamicDataColumn(string name) : base(name)
        {
        }

        public DateTimeDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.DateTime;

        public sealed override DateTime GetDateTimeValue(in int row)
        {
            return GetValue(in row);
        }

        public sealed override string GetStringValue(in int row)
        {
            // Unlike the decimal and double columns, this formats with the current culture, so the
            // text depends on the thread's culture settings.
            return GetValue(row).ToString();
        }

        protected sealed override DynamicDataColumn<DateTime> CopyInstance(int rowCapacity)
        {
            return new DateTimeDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DateTimeDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of DateTime? values; its nullable copy hook maps to DateTimeDynamicDataColumn.
    /// </summary>
    [DataContract]
    public class NullableDateTimeDynamicDataColumn : NullableStructDynamicDataColumn<DateTime>
    {
        public NullableDateTimeDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableDateTimeDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.DateTime;

        public sealed override string GetStringValue(in int row)
        {
            // Null rows give a null string; other values use the current culture, as in the
            // non-nullable column.
            return GetValue(row)?.ToString();
        }

        protected sealed override DynamicDataColumn<DateTime?> CopyInstance(int rowCapacity)
        {
            return new NullableDateTimeDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DateTimeDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of non-nullable decimal values; it has no typed decimal accessor, so the decimal is
    /// readable only as text or through the generic base.
    /// </summary>
    [DataContract]
    public class DecimalDynamicDataColumn : StructDynamicDataColumn<decimal>
    {
        public DecimalDynamicDataColumn(string name) : base(name)
        {
        }

        public DecimalDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Decimal;

        public sealed override string GetStringValue(in int row)
        {
            // Invariant formatting keeps "." as the decimal separator whatever the culture, so
            // 1.5m always becomes "1.5".
            return GetValue(row).ToString(InvariantNumberFormat);
        }

        protected sealed override DynamicDataColumn<decimal> CopyInstance(int rowCapacity)
        {
            return new DecimalDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DecimalDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of decimal? values, formatted invariantly like the non-nullable one.
    /// </summary>
    [DataContract]
    public class NullableDecimalDynamicDataColumn : NullableStructDynamicDataColumn<decimal>
    {
        public NullableDecimalDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableDecimalDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Decimal;

        public sealed override string GetStringValue(in int row)
        {
            // The null-conditional call skips formatting for null rows and returns null.
            return GetValue(row)?.ToString(InvariantNumberFormat);
        }

        protected sealed override DynamicDataColumn<decimal?> CopyInstance(int rowCapacity)
        {
            return new NullableDecimalDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DecimalDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of non-nullable double values, with a typed GetDoubleValue accessor.
    /// </summary>
    [DataContract]
    public class DoubleDynamicDataColumn : StructDynamicDataColumn<double>
    {
        public DoubleDynamicDataColumn(string name) : base(name)
        {
        }

        public DoubleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Double;

        public sealed override double GetDoubleValue(in int row)
        {
            return GetValue(row);
        }

        public sealed override string GetStringValue(in int row)
        {
            // Invariant formatting keeps the text independent of the current culture, so 2.25
            // formats as "2.25".
            return GetValue(row).ToString(InvariantNumberFormat);
        }

        protected sealed override DynamicDataColumn<double> CopyInstance(int rowCapacity)
        {
            return new DoubleDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DoubleDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// Column of double? values; GetDoubleValue is not overridden here, so it throws from the base.
    /// </summary>
    [DataContract]
    public class NullableDoubleDynamicDataColumn : NullableStructDynamicDataColumn<double>
    {
        public NullableDoubleDynamicDataColumn(string name) : base(name)
        {
        }

        public NullableDoubleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
        {
        }

        public override DynamicDataType Type => DynamicDataType.Double;

        public sealed override string GetStringValue(in int row)
        {
            return GetValue(row)?.ToString(InvariantNumberFormat);
        }

        protected sealed override DynamicDataColumn<double?> CopyInstance(int rowCapacity)
        {
            return new NullableDoubleDynamicDataColumn(Name, rowCapacity);
        }

        protected sealed override DynamicDataColumn CopyNonNullableInstance(int rowCapacity)
        {
            return new DoubleDynamicDataColumn(Name, rowCapacity);
        }
    }

    /// <summary>
    /// KnownType points DataContractSerializer at the static GetKnownTypes method, so fields typed
    /// as this abstract class can be deserialized into the concrete column classes.
    /// </summary>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class DynamicDataColumn
    {
        /// <summary>
        /// Shared invariant format that the numeric columns use when turning values into strings.
        /// </summary>
        protected static readonly NumberFormatInfo InvariantNumberFormat = NumberFormatInfo.InvariantInfo;

        public DynamicDataColumn(string name)
        {
            Name = name;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null Name is left out of the serialized data.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual string Name { get; set; }

        public virtual bool IsNullable => false;

        public virtual bool IsArray => false;

        /// <summary>
        /// CLR type of the stored values; ToString treats a generic type here as Nullable&lt;T&gt;
        /// and prints its argument followed by "?".
        /// </summary>
        public abstract Type DataType { get; }

        public abstract DynamicDataType Type { get; }

        /// <summary>
        /// Accessors that box and unbox row values as object, letting callers work with a column
        /// without knowing its element type.
        /// </summary>
        public abstract object GetWrappedValue(in int row);
        public abstract void SetWrappedValue(in int row, object value);

        public abstract void ClearValue(in int row);

        public abstract void SetDataValue(in int row, DynamicData value);

        public abstract bool IsEmpty(in int row);

        public abstract bool IsNull(in int row);

        public abstract IEnumerable<object> GetWrappedValues(int count);

        public abstract void Compress();

        /// <summary>
        /// With withRows false, the copy is meant to carry only the column shape, not the stored
        /// rows.
        /// </summary>
        public abstract DynamicDataColumn Copy(int rowCapacity, bool withRows = true);

        public abstract DynamicDataColumn CopyNonNullable(int rowCapacity);

        protected abstract DynamicDataColumn CopyNonNullableInstance(int rowCapacity);

        public abstract void CopyTo(DynamicDataColumn destination, in int row, in int destinationRow);

        internal abstract object CreateHashSet(int capacity);

        internal abstract void AppendValuesToHashSet(object values, int count);

        internal abstract int GetHashSetCount(object values);

        internal abstract void RemoveDefaultValuesInHashSet(object values);

        internal abstract void AppendValues(object values);

        internal abstract IList GetWrappedRowValues();

        internal abstract void SetNullRowsIfEmpty();

        public abstract void ClearRows(in int capacity);

        public abstract void ClearRowsWithFill(int count);

        public abstract FrozenDynamicDataColumn ToWrappedFrozen();

        /// <summary>
        /// Returns a new column together with a count, as a tuple.
        /// </summary>
        public abstract (DynamicDataColumn newColumn, int count) GetNonRepeatingColumn(int count, bool withEmptyValues = true);

        public abstract IEnumerable<int> FindDuplicateRows(int rowCount, StringComparison comparison = StringComparison.CurrentCulture);

        internal abstract IEnumerable<int[]> GroupRows(ICollection<int> rows, StringComparison comparison);

        protected abstract void CopyValuesWithCast(int rowCount, DynamicDataColumn column);

        /// <summary>
        /// The base has no fallback value; columns that keep one are expected to override this.
        /// </summary>
        public virtual object GetWrappedFallbackValue()
        {
            return null;
        }

        /// <summary>
        /// Counts stored entries, which can be fewer than the table's rows; a null row list counts
        /// as zero.
        /// </summary>
        public int GetRowCount()
        {
            return GetWrappedRowValues()?.Count ?? 0;
        }

        /// <summary>
        /// Converts the boxed value to T with TypesHelper.Convert, then stores it through
        /// SetValueCore, with its padding rules.
        /// </summary>
        protected static void SetWrappedValueCore<T>(in int row, object value, List<T> rowValues, in T fallbackValue, Func<T, bool> isDefault)
        {
            var wrapped = TypesHelper.Convert<T>(value, false);
            SetValueCore<T>(row, wrapped, rowValues, fallbackValue, isDefault);
        }

        /// <summary>
        /// Same conversion as SetWrappedValueCore, but the value then passes through
        /// SetValueCoreWithCheck, which collapses default-like values first.
        /// </summary>
        protected static void SetWrappedValueCoreWithCheck<T>(in int row, object value, List<T> rowValues, in T fallbackValue, Func<T, bool> isDefault)
        {
            var wrapped = TypesHelper.Convert<T>(value, false);
            SetValueCoreWithCheck<T>(row, wrapped, rowValues, fallbackValue, isDefault);
        }

        /// <summary>
        /// Writes one row into the list. A row equal to the count is appended, and a row below it
        /// is overwritten. A row beyond the end pads the gap with fallbackValue and then appends.
        /// For example, with count 2, row 5, fallback 0 and value 7, it adds 0 at indexes 2 to 4,
        /// then 7, giving a count of 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void SetValueCore<T>(in int row, in T value, List<T> rowValues, in T fallbackValue, Func<T, bool> isDefault)
        {
            var count = rowValues.Count;
            if (count == row)
            {
                rowValues.Add(value);
            }
            else if (count > row)
            {
                rowValues[row] = value;
            }
            else
            {
                // When both the fallback and the value are default, nothing is added and the list
                // stays short. With count 2, row 5 and value 0, the count stays at 2.
                if (!isDefault(fallbackValue) || !isDefault(value))
                {
                    for (int index = count; index < row; index++)
                        rowValues.Add(fallbackValue);

                    rowValues.Add(value);
                }
            }
        }

        /// <summary>
        /// Any value that isDefault accepts is replaced with default(T) before storing, so every
        /// default-like value is stored in one form.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void SetValueCoreWithCheck<T>(in int row, T value, List<T> rowValues, in T fallbackValue, Func<T, bool> isDefault)
        {
            if (isDefault(value))
                value = default(T);

            SetValueCore<T>(row, value, rowValues, fallbackValue, isDefault);
        }

        /// <summary>
        /// Removes trailing entries equal to fallbackValue, and drops the whole list when every
        /// entry matches. For example, [1, 2, 0, 0] with fallback 0 finds its last non-fallback
        /// entry at index 1 and removes indexes 2 and 3, leaving [1, 2].
        /// </summary>
        protected static void CleanBottom<T>(List<T> rowValues, Action<List<T>> setRows, T fallbackValue, Func<T, T, bool> equals)
        {
            // A null or empty list has nothing to trim and is left as it is.
            if (rowValues == null || rowValues.Count == 0)
                return;

            var lastIndex = rowValues.FindLastIndex(r => !equals(r, fallbackValue));
            if (lastIndex < 0) // если все значения пустые
            {
                // When no entry differs from the fallback, the list is released through setRows
                // instead of being cleared in place.
                if (rowValues.All(r => equals(r, fallbackValue)))
                    setRows(null);

                return;
            }

            // Turns the last kept index into the number of entries to keep.
            lastIndex++;
            var count = rowValues.Count;
            if (count == lastIndex)
                return; // последний элемент задан явно

            rowValues.RemoveRange(lastIndex, count - lastIndex);
        }

        /// <summary>
        /// Picks a new fallback value from the end of the list. A single entry becomes the
        /// fallback, and the list is released. Otherwise, when the last two entries match, that
        /// value becomes the fallback and the trailing run equal to it is trimmed. For example, [5,
        /// 3, 3, 3] with tableRowCount 4 sets the fallback to 3 and leaves [5].
        /// </summary>
        protected static void SetFallbackValue<T>(in int tableRowCount, List<T> rowValues, Action<List<T>> setRows, Action<T> setFallbackValue, Func<T, T, bool> equals)
        {
            // Acts only when the list covers exactly tableRowCount rows, so its last entry really
            // is the table's last row; shorter, null or empty lists are left alone.
            if (rowValues == null || rowValues.Count != tableRowCount || rowValues.Count == 0)
                return;

            int count = rowValues.Count;

            int index = count - 1;
            if (index == 0) // одиночное значение
            {
                // The one stored value moves into the fallback before the list is released, so the
                // value is kept.
                setFallbackValue(rowValues[0]);
                setRows(null);
            }
            else if (index > 0)
            {
                T value = rowValues[index];
                if (equals(value, rowValues[index - 1])) // последние два значения должны быть одинаковыми
                {
                    setFallbackValue(value);
                    CleanBottom<T>(rowValues, setRows, value, equals);
                }
            }
        }

        /// <summary>
        /// An empty list is replaced with null; a null list is left as it is, because
        /// rowValues?.Count is then null and not 0.
        /// </summary>
        protected static void SetNullRowsIfEmpty<T>(List<T> rowValues, Action<List<T>> setRows)
        {
            if (rowValues?.Count == 0)
            {
                setRows(null);
            }
        }

        /// <summary>
        /// Reuses the existing list when its capacity already reaches the requested size, and
        /// otherwise replaces it with a new list of that capacity.
        /// </summary>
        protected static void ClearRows<T>(List<T> rowValues, Action<List<T>> setRows, in int capacity)
        {
            if (rowValues == null || rowValues.Capacity < capacity)
                setRows(new List<T>(capacity));
            else
                rowValues.Clear();
        }

        /// <summary>
        /// Builds a short summary: name, element type name, fallback value, row count, and the
        /// stored values when there are 1 to 5 rows.
        /// </summary>
        public override string ToString()
        {
            // For a generic DataType such as Nullable<Int32>, this prints "Int32?"; other types
            // print their plain Name.
            var dataTypeName = DataType.IsGenericType ? DataType.GetGenericArguments()[0].Name + "?" : DataType.Name;
            var fallbackValue = GetWrappedFallbackValue();
            var fallbackValueString = fallbackValue == null || fallbackValue == ObjectHelper.GetDefaultValue(DataType) ? null : fallbackValue.ToString();
            var rowCount = GetWrappedRowValues()?.Count ?? 0;
            // Lists values only for small columns: 0 rows or more than 5 rows give no bracketed
            // list.
            var rowValuesString = rowCount == 0 || rowCount > 5 ? null : "  [" + String.Join(", ", GetWrappedRowValues().OfType<object>()) + "]";
            return $"{Name} {dataTypeName} {fallbackValueString} Rows: {rowCount}{rowValuesString}";
        }

        /// <summary>
        /// The typed accessors throw NotSupportedException by default; each concrete column
        /// overrides only the ones matching its stored type.
        /// </summary>
        public virtual bool GetBooleanValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual byte GetByteValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual int GetInt32Value(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual long GetInt64Value(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual float GetSingleValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual double GetDoubleValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual string GetStringValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual DateTime GetDateTimeValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual Guid GetGuidValue(in int row)
        {
            throw new NotSupportedException();
        }

        public virtual byte[] GetByteArrayValue(in int row)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumerates the concrete column classes for DataContractSerializer; a column class
        /// missing from this list is unknown to the serializer when a field typed as the base class
        /// holds it.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(BooleanDynamicDataColumn);
            yield return typeof(CharDynamicDataColumn);
            yield return typeof(SByteDynamicDataColumn);
            yield return typeof(ByteDynamicDataColumn);
            yield return typeof(Int16DynamicDataColumn);
            yield return typeof(UInt16DynamicDataColumn);
            yield return typeof(Int32DynamicDataColumn);
            yield return typeof(UInt32DynamicDataColumn);
            yield return typeof(Int64DynamicDataColumn);
            yield return typeof(UInt64DynamicDataColumn);
            yield return typeof(SingleDynamicDataColumn);
            yield return typeof(DoubleDynamicDataColumn);
            yield return typeof(DecimalDynamicDataColumn);
            yield return typeof(StringDynamicDataColumn);
            yield return typeof(DateTimeDynamicDataColumn);
            yield return typeof(TimeSpanDynamicDataColumn);
            yield return typeof(GuidDynamicDataColumn);
            yield return typeof(ByteArrayDynamicDataColumn);
            yield return typeof(NullableBooleanDynamicDataColumn);
            yield return typeof(NullableCharDynamicDataColumn);
            yield return typeof(NullableSByteDynamicDataColumn);
            yield return typeof(NullableByteDynamicDataColumn);
            yield return typeof(NullableInt16DynamicDataColumn);
            yield return typeof(NullableUInt16DynamicDataColumn);
            yield return typeof(NullableInt32DynamicDataColumn);
            yield return typeof(NullableUInt32DynamicDataColumn);
            yield return typeof(NullableInt64DynamicDataColumn);
            yield return typeof(NullableUInt64DynamicDataColumn);
            yield return typeof(NullableSingleDynamicDataColumn);
            yield return typeof(NullableDoubleDynamicDataColumn);
            yield return typeof(NullableDecimalDynamicDataColumn);
            yield return typeof(NullableStringDynamicDataColumn);
            yield return typeof(NullableDateTimeDynamicDataColumn);
            yield return typeof(NullableTimeSpanDynamicDataColumn);
            yield return typeof(NullableGuidDynamicDataColumn);
        }

        /// <summary>
        /// Maps a CLR type and a nullable flag to a concrete column. Because Type.GetTypeCode
        /// returns the underlying code for an enum, an enum type gets the column for its underlying
        /// integer type.
        /// </summary>
        public static DynamicDataColumn Create(string name, Type type, int capacity, bool nullable = false)
        {
            if (nullable)
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return new NullableBooleanDynamicDataColumn(name, capacity);
                    case TypeCode.Char: return new NullableCharDynamicDataColumn(name, capacity);
                    case TypeCode.SByte: return new NullableSByteDynamicDataColumn(name, capacity);
                    case TypeCode.Byte: return new NullableByteDynamicDataColumn(name, capacity);
                    case TypeCode.Int16: return new NullableInt16DynamicDataColumn(name, capacity);
                    case TypeCode.UInt16: return new NullableUInt16DynamicDataColumn(name, capacity);
                    case TypeCode.Int32: return new NullableInt32DynamicDataColumn(name, capacity);
                    case TypeCode.UInt32: return new NullableUInt32DynamicDataColumn(name, capacity);
                    case TypeCode.Int64: return new NullableInt64DynamicDataColumn(name, capacity);
                    case TypeCode.UInt64: return new NullableUInt64DynamicDataColumn(name, capacity);
                    case TypeCode.Single: return new NullableSingleDynamicDataColumn(name, capacity);
                    case TypeCode.Double: return new NullableDoubleDynamicDataColumn(name, capacity);
                    case TypeCode.Decimal: return new NullableDecimalDynamicDataColumn(name, capacity);
                    case TypeCode.DateTime: return new NullableDateTimeDynamicDataColumn(name, capacity);
                    case TypeCode.String: return new NullableStringDynamicDataColumn(name, capacity);
                    // TimeSpan and Guid have TypeCode.Object, so they are matched by identity
                    // here, not by type code.
                    default:
                        if (type == typeof(TimeSpan))
                            return new NullableTimeSpanDynamicDataColumn(name, capacity);

                        if (type == typeof(Guid))
                            return new NullableGuidDynamicDataColumn(name, capacity);

                        break;
                }
            }
            else
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return new BooleanDynamicDataColumn(name, capacity);
                    case TypeCode.Char: return new CharDynamicDataColumn(name, capacity);
                    case TypeCode.SByte: return new SByteDynamicDataColumn(name, capacity);
                    case TypeCode.Byte: return new ByteDynamicDataColumn(name, capacity);
                    case TypeCode.Int16: return new Int16DynamicDataColumn(name, capacity);
                    case TypeCode.UInt16: return new UInt16DynamicDataColumn(name, capacity);
                    case TypeCode.Int32: return new Int32DynamicDataColumn(name, capacity);
                    case TypeCode.UInt32: return new UInt32DynamicDataColumn(name, capacity);
                    case TypeCode.Int64: return new Int64DynamicDataColumn(name, capacity);
                    case TypeCode.UInt64: return new UInt64DynamicDataColumn(name, capacity);
                    case TypeCode.Single: return new SingleDynamicDataColumn(name, capacity);
                    case TypeCode.Double: return new DoubleDynamicDataColumn(name, capacity);
                    case TypeCode.Decimal: return new DecimalDynamicDataColumn(name, capacity);
                    case TypeCode.DateTime: return new DateTimeDynamicDataColumn(name, capacity);
                    case TypeCode.String: return new StringDynamicDataColumn(name, capacity);
                    default:
                        if (type == typeof(TimeSpan))
                            return new TimeSpanDynamicDataColumn(name, capacity);

                        if (type == typeof(Guid))
                            return new GuidDynamicDataColumn(name, capacity);

                        break;
                }
            }

            // byte[] is checked after both switches, so it gets the same
            // ByteArrayDynamicDataColumn whatever the nullable flag.
            if (type == typeof(byte[]))
                return new ByteArrayDynamicDataColumn(name, capacity);

            // Any other type throws NotSupportedException, with the type's full name as the
            // message.
            throw new NotSupportedException(type.FullName);
        }

        /// <summary>
        /// Creates a column of newType, sized to this column's stored row count and keeping its
        /// nullability unless newNullable is given. The new column then pulls rowCount values from
        /// this one through CopyValuesWithCast.
        /// </summary>
        public DynamicDataColumn CreateWithCastType(int rowCount, Type newType, bool? newNullable = null)
        {
            var column = Create(Name, newType, GetRowCount(), newNullable ?? IsNullable);
            column.CopyValuesWithCast(rowCount, this);
            return column;
        }

        public abstract void InitRows();

        /// <summary>
        /// No-op hook; subclasses override it to trim their own row lists.
        /// </summary>
        internal virtual void CleanBottom()
        {
        }

        /// <summary>
        /// No-op hook; subclasses override it to move a repeated tail into their fallback value.
        /// </summary>
        internal virtual void OptimizeFallbackValue(in int tableRowCount)
        {
        }

        /// <summary>
        /// Compacts storage in a fixed order: trim trailing fallback rows, then optimize the
        /// fallback, then release an empty list. If an override uses the SetFallbackValue helper,
        /// that helper acts only when the list still holds exactly tableRowCount entries, which the
        /// trimming step may already have prevented.
        /// </summary>
        public void Optimize(in int tableRowCount)
        {
            CleanBottom();

            OptimizeFallbackValue(tableRowCount);

            // Runs last, so it releases any row list the earlier steps left empty.
            SetNullRowsIfEmpty();
        }
    }
}
