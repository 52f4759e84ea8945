/*
 * Holds the per-row values of one table column in a typed List<T> that may be shorter than the
 * table or null, so rows past its end read as a default or a fallback value. The abstract base
 * gives object-typed access, a factory choosing the concrete column from a Type and a nullable
 * flag, DataContract known types, and static helpers for reading, writing, trimming and fallback
 * choice that subclasses bind to their storage through a SetRows delegate. Optimize runs
 * CleanBottom, OptimizeFallbackValue and SetNullRowsIfEmpty in that order and may leave the
 * storage null, so InitRows must run before SetValue writes again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public abstract partial class DynamicDataColumn
    {
        public DynamicDataColumn(string name)
        {
            Name = name;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; } // There are nothing specific to do on set name (renamed a primary column).

        public abstract Type DataType { get; }

        public abstract Object GetWrappedValue(Int32 row);
        public abstract void SetWrappedValue(Int32 row, Object value);

        /// <summary>
        /// The base has no fallback and returns null; columns with a fallback return their
        /// FallbackValue, which ToString then shows when it is not the type's default.
        /// </summary>
        public virtual object GetWrappedFallbackValue() => null;

        /// <summary>
        /// Stores the value held by data in the given row; a null data or a value of another type
        /// leaves the row as it is, like <see cref="SetWrappedValue"/>.
        /// </summary>
        public void SetDataValue(Int32 row, DynamicData data) => SetWrappedValue(row, data?.GetWrappedValue());

        /// <summary>
        /// Returns the raw storage, which can be null after Optimize or ClearRows; GetRowCount and
        /// ToString read it untyped through this.
        /// </summary>
        internal abstract IList GetWrappedRowValues();

        /// <summary>
        /// The base does nothing here; columns with a fallback value trim trailing rows that equal
        /// it.
        /// </summary>
        internal virtual void CleanBottom()
        {

        }

        /// <summary>
        /// No-ops in the base, so Optimize on a column without a fallback only releases empty
        /// storage.
        /// </summary>
        internal virtual void OptimizeFallbackValue(int tableRowCount)
        {

        }

        internal abstract void SetNullRowsIfEmpty();

        /// <summary>
        /// Optimizes this one column over tableRowCount rows the way DynamicDataTable.Optimize does:
        /// trailing values are trimmed, the fallback value chosen, and empty storage released.
        /// </summary>
        public void Optimize(ref int tableRowCount)
        {
            // With zero table rows nothing can be trimmed or chosen as fallback, so only the
            // empty-storage release below runs.
            if (tableRowCount > 0)
            {
                // Trimming first matters: if it removes any rows, the stored count no longer
                // equals tableRowCount and OptimizeFallbackValue leaves the fallback as it is; if
                // it drops the storage, that step returns at once.
                CleanBottom();
                OptimizeFallbackValue(tableRowCount);
            }

            SetNullRowsIfEmpty();
        }

        /// <summary>
        /// Counts stored rows, not table rows; null storage counts as 0.
        /// </summary>
        public int GetRowCount() => GetWrappedRowValues()?.Count ?? 0;

        public abstract void ClearRows(Int32 capacity);

        /// <summary>
        /// Rows at or past the stored count read as default(T); a negative row reaches the List
        /// indexer, which throws ArgumentOutOfRangeException.
        /// </summary>
        protected static T GetValueCore<T>(Int32 row, List<T> rowValues)
        {
            if (rowValues == null || rowValues.Count <= row)
                return default(T);

            return rowValues[row];
        }

        protected static T GetValueCoreWithFallbackValue<T>(Int32 row, List<T> rowValues, T fallbackValue)
        {
            if (rowValues == null || rowValues.Count <= row)
                return fallbackValue;

            return rowValues[row];
        }

        /// <summary>
        /// A stored null yields defaultValue, not the fallback; a missing row yields the fallback
        /// unless it is null. Example: stored [null, 3] gives defaultValue for row 0, 3 for row 1,
        /// and the fallback for row 2.
        /// </summary>
        protected static T GetValueCoreWithFallbackValue<T>(Int32 row, List<T> rowValues, T fallbackValue, T defaultValue)
        {
            if (rowValues != null && rowValues.Count > row)
            {
                var rowValue = rowValues[row];
                if (rowValue != null)
                    return rowValue;

                return defaultValue;
            }

            if (fallbackValue != null)
                return fallbackValue;

            return defaultValue;
        }

        /// <summary>
        /// The `is T` test is false for a null value and for any other type, so such writes change
        /// nothing, even for nullable columns.
        /// </summary>
        protected static void SetWrappedValueCore<T>(Int32 row, Object value, List<T> rowValues, T fallbackValue, Func<T, Boolean> isDefault)
        {
            if (value is T typedValue)
                SetValueCore(row, typedValue, rowValues, fallbackValue, isDefault);
        }

        protected static void SetWrappedValueCoreWithCheck<T>(Int32 row, Object value, List<T> rowValues, T fallbackValue, Func<T, Boolean> isDefault)
        {
            if (value is T typedValue)
                SetValueCoreWithCheck(row, typedValue, rowValues, fallbackValue, isDefault);
        }

        /// <summary>
        /// Three cases by position: a row equal to the count appends, a row inside the list
        /// overwrites, and a row past the end pads the gap. rowValues must not be null here.
        /// </summary>
        protected static void SetValueCore<T>(Int32 row, T value, List<T> rowValues, T fallbackValue, Func<T, Boolean> isDefault)
        {
            if (rowValues.Count == row)
            {
                rowValues.Add(value);
                return;
            }

            if (rowValues.Count > row)
            {
                rowValues[row] = value;
                return;
            }

            // A default written past the end is skipped when the fallback is also default, since
            // reading that row already gives the same result.
            if (isDefault(value) && isDefault(fallbackValue))
                return;

            // Example: count 2, row 5, fallback 7, value 9 adds 7 at rows 2, 3 and 4, then 9 at
            // row 5, for a count of 6.
            while (rowValues.Count < row)
                rowValues.Add(fallbackValue);

            rowValues.Add(value);
        }

        protected static void SetValueCoreWithCheck<T>(Int32 row, T value, List<T> rowValues, T fallbackValue, Func<T, Boolean> isDefault)
        {
            // Values the column counts as default are stored as default(T) itself, so later
            // comparisons see one form.
            if (isDefault(value))
                value = default(T);

            SetValueCore(row, value, rowValues, fallbackValue, isDefault);
        }

        /// <summary>
        /// Rows past the stored end read as the fallback, so a trailing run equal to it can go.
        /// Example: [1, 5, 0, 0] with fallback 0 finds last index 1 and removes 2 rows, leaving [1,
        /// 5].
        /// </summary>
        protected static void CleanBottom<T>(List<T> rowValues, Action<List<T>> setRows, T fallbackValue, Func<T, T, Boolean> equals)
        {
            if (rowValues.Count == 0)
                return;

            var lastIndex = rowValues.FindLastIndex(r => !equals(r, fallbackValue));
            if (lastIndex < 0)
            {
                // No row differs from the fallback, so the storage is dropped through setRows
                // rather than kept as a list of fallback copies.
                if (rowValues.All(r => equals(r, fallbackValue)))
                    setRows(null);

                return;
            }

            var removeFrom = lastIndex + 1;
            // The last row already differs from the fallback, so nothing trails.
            if (removeFrom == rowValues.Count)
                return;

            rowValues.RemoveRange(removeFrom, rowValues.Count - removeFrom);
        }

        /// <summary>
        /// Works only when the storage covers exactly the table's rows; a shorter list already
        /// relies on the current fallback for its missing rows.
        /// </summary>
        protected static void SetFallbackValue<T>(int tableRowCount, List<T> rowValues, Action<List<T>> setRows, Action<T> setFallbackValue, Func<T, T, Boolean> equals)
        {
            if (rowValues == null || rowValues.Count != tableRowCount || rowValues.Count == 0)
                return;

            var lastIndex = rowValues.Count - 1;
            // A single stored row becomes the fallback and the storage is dropped, since every row
            // now reads that value.
            if (lastIndex == 0)
            {
                setFallbackValue(rowValues[0]);
                setRows(null);
                return;
            }

            var lastValue = rowValues[lastIndex];
            // When the last two rows are equal, that value becomes the fallback and its trailing
            // run is cut. Example: [3, 8, 8, 8] with 4 table rows sets fallback 8 and leaves [3];
            // rows 1 to 3 still read 8. If the last two differ, nothing changes.
            if (equals(lastValue, rowValues[lastIndex - 1]))
            {
                setFallbackValue(lastValue);
                CleanBottom(rowValues, setRows, lastValue, equals);
            }
        }

        /// <summary>
        /// An empty list becomes null, and RowValues is not written when null because of
        /// EmitDefaultValue = false.
        /// </summary>
        protected static void SetNullRowsIfEmpty<T>(List<T> rowValues, Action<List<T>> setRows)
        {
            if (rowValues != null && rowValues.Count == 0)
                setRows(null);
        }

        /// <summary>
        /// The list is reused when its capacity suffices; null storage or a smaller capacity gets a
        /// new list of the requested capacity.
        /// </summary>
        protected static void ClearRows<T>(List<T> rowValues, Action<List<T>> setRows, Int32 capacity)
        {
            if (rowValues == null || rowValues.Capacity < capacity)
            {
                setRows(new List<T>(capacity));
                return;
            }

            rowValues.Clear();
        }

        /// <summary>
        /// These typed getters throw NotSupportedException unless a concrete column overrides the
        /// one for its type.
        /// </summary>
        public virtual Boolean GetBooleanValue(Int32 row) => throw new NotSupportedException();
        public virtual Int32 GetInt32Value(Int32 row) => throw new NotSupportedException();
        public virtual Int64 GetInt64Value(Int32 row) => throw new NotSupportedException();
        public virtual Single GetSingleValue(Int32 row) => throw new NotSupportedException();
        public virtual Double GetDoubleValue(Int32 row) => throw new NotSupportedException();
        public virtual String GetStringValue(Int32 row) => throw new NotSupportedException();
        public virtual DateTime GetDateTimeValue(Int32 row) => throw new NotSupportedException();
        public virtual Guid GetGuidValue(Int32 row) => throw new NotSupportedException();
        public virtual Byte[] GetByteArrayValue(Int32 row) => throw new NotSupportedException();

        public override string ToString()
        {
            // A generic DataType such as Nullable<Int32> shows as its first type argument plus
            // "?", e.g. "Int32?".
            var typeName = DataType.IsGenericType ? DataType.GetGenericArguments()[0].Name + "?" : DataType.Name;
            var value = GetWrappedFallbackValue();
            var fallBackValue = value == null || value == ObjectHelper.GetDefaultValue(DataType) ? null : value.ToString();

            var rowCount = GetWrappedRowValues()?.Count ?? 0;
            // Row values are listed only for 1 to 5 stored rows; OfType<object> skips null
            // elements.
            var rowValues = (rowCount == 0 || rowCount > 5) ? null : "  [" + String.Join(", ", GetWrappedRowValues().OfType<object>()) + "]";
            return string.Format("{0} {1} {2} Rows: {3}{4}", Name, typeName, fallBackValue, rowCount, rowValues);
        }

        /// <summary>
        /// Named by the KnownType attribute so DataContractSerializer can read each concrete column
        /// behind a DynamicDataColumn member; the byte array column has no nullable twin here, as
        /// in Create.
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
        /// Chooses by TypeCode, so an enum type yields the column of its underlying integer type. A
        /// Nullable&lt;&gt; type has TypeCode.Object and ends in NotSupportedException; callers
        /// pass the underlying type and set nullable.
        /// </summary>
        public static DynamicDataColumn Create(string name, Type type, int capacity, Boolean nullable = false)
        {
            switch (System.Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return nullable ? (DynamicDataColumn)new NullableBooleanDynamicDataColumn(name, capacity) : new BooleanDynamicDataColumn(name, capacity);
                case TypeCode.Char:
                    return nullable ? (DynamicDataColumn)new NullableCharDynamicDataColumn(name, capacity) : new CharDynamicDataColumn(name, capacity);
                case TypeCode.SByte:
                    return nullable ? (DynamicDataColumn)new NullableSByteDynamicDataColumn(name, capacity) : new SByteDynamicDataColumn(name, capacity);
                case TypeCode.Byte:
                    return nullable ? (DynamicDataColumn)new NullableByteDynamicDataColumn(name, capacity) : new ByteDynamicDataColumn(name, capacity);
                case TypeCode.Int16:
                    return nullable ? (DynamicDataColumn)new NullableInt16DynamicDataColumn(name, capacity) : new Int16DynamicDataColumn(name, capacity);
                case TypeCode.UInt16:
                    return nullable ? (DynamicDataColumn)new NullableUInt16DynamicDataColumn(name, capacity) : new UInt16DynamicDataColumn(name, capacity);
                case TypeCode.Int32:
                    return nullable ? (DynamicDataColumn)new NullableInt32DynamicDataColumn(name, capacity) : new Int32DynamicDataColumn(name, capacity);
                case TypeCode.UInt32:
                    return nullable ? (DynamicDataColumn)new NullableUInt32DynamicDataColumn(name, capacity) : new UInt32DynamicDataColumn(name, capacity);
                case TypeCode.Int64:
                    return nullable ? (DynamicDataColumn)new NullableInt64DynamicDataColumn(name, capacity) : new Int64DynamicDataColumn(name, capacity);
                case TypeCode.UInt64:
                    return nullable ? (DynamicDataColumn)new NullableUInt64DynamicDataColumn(name, capacity) : new UInt64DynamicDataColumn(name, capacity);
                case TypeCode.Single:
                    return nullable ? (DynamicDataColumn)new NullableSingleDynamicDataColumn(name, capacity) : new SingleDynamicDataColumn(name, capacity);
                case TypeCode.Double:
                    return nullable ? (DynamicDataColumn)new NullableDoubleDynamicDataColumn(name, capacity) : new DoubleDynamicDataColumn(name, capacity);
                case TypeCode.Decimal:
                    return nullable ? (DynamicDataColumn)new NullableDecimalDynamicDataColumn(name, capacity) : new DecimalDynamicDataColumn(name, capacity);
                case TypeCode.DateTime:
                    return nullable ? (DynamicDataColumn)new NullableDateTimeDynamicDataColumn(name, capacity) : new DateTimeDynamicDataColumn(name, capacity);
                case TypeCode.String:
                    return nullable ? (DynamicDataColumn)new NullableStringDynamicDataColumn(name, capacity) : new StringDynamicDataColumn(name, capacity);
                default:
                    // TimeSpan and Guid have TypeCode.Object, so they are matched by exact type
                    // here.
                    if (type == typeof(TimeSpan))
                        return nullable ? (DynamicDataColumn)new NullableTimeSpanDynamicDataColumn(name, capacity) : new TimeSpanDynamicDataColumn(name, capacity);
                    if (type == typeof(Guid))
                        return nullable ? (DynamicDataColumn)new NullableGuidDynamicDataColumn(name, capacity) : new GuidDynamicDataColumn(name, capacity);
                    break;
            }
            // Byte arrays also fall through the switch; the nullable flag is ignored for them.
            if (type == typeof(Byte[]))
                return new ByteArrayDynamicDataColumn(name, capacity);

            throw new NotSupportedException(type.FullName);
        }
    }

    [DataContract]
    public abstract partial class DynamicDataColumn<T> : DynamicDataColumn
    {
        public DynamicDataColumn(string name, Int32 rowCapacity) : base(name)
        {
            // A new column starts with empty, non-null storage of the given capacity.
            RowValues = new List<T>(rowCapacity);
        }

        public sealed override Type DataType => typeof(T);

        /// <summary>
        /// May be shorter than the table or null; null is not serialized because of
        /// EmitDefaultValue = false.
        /// </summary>
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual List<T> RowValues { get; set; }

        public virtual T GetValue(Int32 row) => GetValueCore(row, RowValues);
        /// <summary>
        /// Passes default as the fallback, so gaps created by writing past the end are padded with
        /// default(T).
        /// </summary>
        public virtual void SetValue(Int32 row, T value) => SetValueCore(row, value, RowValues, default, IsDefault);

        /// <summary>
        /// Decides when a write past the end can be skipped and, in the WithCheck helpers, which
        /// values are normalized to default(T).
        /// </summary>
        protected abstract Boolean IsDefault(T value);

        public override Object GetWrappedValue(Int32 row) => GetValueCore(row, RowValues);
        public override void SetWrappedValue(Int32 row, Object value) => SetWrappedValueCore(row, value, RowValues, default, IsDefault);

        /// <summary>
        /// Returns the distinct values among the first count rows. Example: stored [2, 2, 5] with
        /// count 5 gives {2, 5, d}, where d is GetDefaultValue() standing for rows 3 and 4; count 2
        /// gives {2}.
        /// </summary>
        public ICollection<T> GetNonRepeatingValues(Int32 count)
        {
            if (count < 0) throw new ArgumentException(nameof(count));

            if (RowValues == null)
            {
                // Without storage every row reads the default value, so one such value represents
                // them all, or none when count is 0.
                if (count != 0)
                    return new List<T>(1) { GetDefaultValue() };
                return new List<T>(0);
            }

            var listCounter = RowValues.Count;

            if (count == listCounter)
                return new HashSet<T>(RowValues);

            if (count > listCounter)
                return new HashSet<T>(RowValues) { GetDefaultValue() };


            var result = new HashSet<T>();
            for (var i = 0; i < count; i++)
                result.Add(RowValues[i]);

            return result;
        }

        /// <summary>
        /// The value that rows past the storage read as; the fallback subclass returns
        /// FallbackValue.
        /// </summary>
        protected virtual T GetDefaultValue() => default(T);

        internal sealed override IList GetWrappedRowValues() => RowValues;

        internal sealed override void SetNullRowsIfEmpty() => SetNullRowsIfEmpty(RowValues, SetRows);

        #region IDataColumn

        public override void ClearRows(Int32 capacity)
        {
            ClearRows(RowValues, SetRows, capacity);
        }

        #endregion

        /// <summary>
        /// Passed as a delegate so the static helpers can replace or null the RowValues property.
        /// </summary>
        protected void SetRows(List<T> newValue) => RowValues = newValue;

        /// <summary>
        /// True when the row has no stored value (the storage is null or ends before it).
        /// </summary>
        public bool IsEmpty(Int32 row) => RowValues == null || row >= RowValues.Count;

        /// <summary>
        /// Gives the column row storage again after Optimize released it, so SetValue can write.
        /// </summary>
        public void InitRows()
        {
            if (RowValues == null)
                RowValues = new List<T>();
        }
    }

    /// <summary>
    /// Adds a FallbackValue that every row past the stored list reads as, and lets Optimize pick it
    /// from a trailing run of equal values so that run need not be stored.
    /// </summary>
    [DataContract]
    public abstract class DynamicDataColumnWithFallbackValue<T> : DynamicDataColumn<T>
    {
        public DynamicDataColumnWithFallbackValue(string name, Int32 rowCapacity) : base(name, rowCapacity)
        {
        }

        /// <summary>
        /// Not serialized while it equals default(T), since EmitDefaultValue is false.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual T FallbackValue { get; set; }

        /// <summary>
        /// Always builds a new list of exactly count values. Example: stored [4, 6], fallback 9,
        /// count 4 gives [4, 6, 9, 9]; count 1 gives [4].
        /// </summary>
        public List<T> GetValues(Int32 count)
        {
            if (count < 0) throw new ArgumentException(nameof(count));

            if (RowValues == null)
            {
                var nullValues = new List<T>(count);
                for (var i = 0; i < count; i++)
                    nullValues.Add(FallbackValue);

                return nullValues;
            }


            var listCounter = RowValues.Count;
            if (count == listCounter)
                return new List<T>(RowValues);

            if (count > listCounter)
            {
                var toMakeUpCount = new List<T>(count);
                toMakeUpCount.AddRange(RowValues);
                for (var i = listCounter; i < count; i++)
                    toMakeUpCount.Add(FallbackValue);

                return toMakeUpCount;
            }

            var toCountDown = new List<T>(count);
            for (var i = 0; i < count; i++)
                toCountDown.Add(RowValues[i]);

            return toCountDown;
        }

        public override T GetValue(Int32 row) => GetValueCoreWithFallbackValue(row, RowValues, FallbackValue);

        /// <summary>
        /// Gaps are padded with the current FallbackValue, so those rows keep that value even if
        /// the fallback changes later.
        /// </summary>
        public override void SetValue(Int32 row, T value) => SetValueCore(row, value, RowValues, FallbackValue, IsDefault);

        public override Object GetWrappedValue(Int32 row) => GetValueCoreWithFallbackValue(row, RowValues, FallbackValue);
        public override void SetWrappedValue(Int32 row, Object value) => SetWrappedValueCore(row, value, RowValues, FallbackValue, IsDefault);

        public sealed override object GetWrappedFallbackValue() => FallbackValue;

        protected sealed override T GetDefaultValue() => FallbackValue;

        /// <summary>
        /// Binds the trim helper to this column's storage and its own Equals(T, T).
        /// </summary>
        internal sealed override void CleanBottom() => CleanBottom(RowValues, SetRows, FallbackValue, Equals);

        /// <summary>
        /// Binds the fallback helper to the storage and to SetFallbackValue, so the helper can set
        /// both.
        /// </summary>
        internal sealed override void OptimizeFallbackValue(int tableRowCount) => SetFallbackValue(tableRowCount, RowValues, SetRows, SetFallbackValue, Equals);

        #region IDataColumn

        public sealed override void ClearRows(Int32 capacity)
        {
            base.ClearRows(capacity);
            // After clearing, the fallback goes back to default(T) so rows past the new storage
            // read as default.
            FallbackValue = default(T);
        }

        #endregion

        private void SetFallbackValue(T newValue) => FallbackValue = newValue;

        /// <summary>
        /// Decides equality for trimming and fallback choice; it overloads object.Equals by
        /// signature rather than overriding it.
        /// </summary>
        protected abstract Boolean Equals(T x, T y);
    }
}
