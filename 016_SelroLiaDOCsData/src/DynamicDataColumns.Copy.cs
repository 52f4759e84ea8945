using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Copying columns, comparing their rows and gathering their distinct values
    /// (DynamicDataTableExtensions builds table copies, duplicate searches and merged columns on these).
    /// </summary>
    public abstract partial class DynamicDataColumn
    {
        /// <summary>
        /// A column of the same type, name and fallback holding the same rows (or no rows and the
        /// default fallback when withRows is false), with room for rowCapacity rows.
        /// </summary>
        public abstract DynamicDataColumn Copy(int rowCapacity, bool withRows = true);

        /// <summary>
        /// An empty column with this name whose rows cannot be null: a nullable column gives its plain
        /// column, any other column an empty column of its own type.
        /// </summary>
        public abstract DynamicDataColumn CopyNonNullable(int rowCapacity);

        /// <summary>
        /// Writes this column's value at row into destination at destinationRow.
        /// </summary>
        public abstract void CopyTo(DynamicDataColumn destination, in int row, in int destinationRow);

        internal abstract object CreateHashSet(int capacity);

        /// <summary>
        /// Adds the values of the first count rows to a set made by CreateHashSet.
        /// </summary>
        internal abstract void AppendValuesToHashSet(object values, int count);

        internal abstract int GetHashSetCount(object values);

        /// <summary>
        /// Drops the default (empty) values from the set and from this column's rows.
        /// </summary>
        internal abstract void RemoveDefaultValuesInHashSet(object values);

        /// <summary>
        /// Appends the values of the set as new rows; nulls are skipped when the column cannot hold them.
        /// </summary>
        internal abstract void AppendValues(object values);

        /// <summary>
        /// The rows among the first rowCount whose value is also found in another of these rows.
        /// </summary>
        public abstract IEnumerable<int> FindDuplicateRows(int rowCount, StringComparison comparison = StringComparison.CurrentCulture);

        /// <summary>
        /// Splits rows into groups of equal values, in the order each value is first met.
        /// </summary>
        internal abstract IEnumerable<int[]> GroupRows(ICollection<int> rows, StringComparison comparison);
    }

    public partial class DynamicDataTable
    {
        /// <summary>
        /// The column of that name, the case of letters aside; null when there is none.
        /// </summary>
        public DynamicDataColumn FindIgnoreCase(string name) => Columns?.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public abstract partial class DynamicDataColumn<T>
    {
        public override DynamicDataColumn Copy(int rowCapacity, bool withRows = true)
        {
            var copy = (DynamicDataColumn<T>)MemberwiseClone();
            copy.RowValues = null;
            if (withRows && RowValues != null)
            {
                copy.RowValues = new List<T>(Math.Max(rowCapacity, RowValues.Count));
                copy.RowValues.AddRange(RowValues);
            }
            else
            {
                // Clearing also resets the fallback of the copy.
                copy.ClearRows(rowCapacity);
            }

            return copy;
        }

        public override DynamicDataColumn CopyNonNullable(int rowCapacity)
        {
            var underlyingType = Nullable.GetUnderlyingType(typeof(T));
            if (underlyingType != null)
                return Create(Name, underlyingType, rowCapacity);

            if (this is NullableStringDynamicDataColumn)
                return new StringDynamicDataColumn(Name, rowCapacity);

            return Copy(rowCapacity, false);
        }

        public override void CopyTo(DynamicDataColumn destination, in int row, in int destinationRow)
        {
            if (destination is DynamicDataColumn<T> typedDestination)
                typedDestination.SetValue(destinationRow, GetValue(row));
            else
                destination.SetWrappedValue(destinationRow, GetWrappedValue(row));
        }

        internal override object CreateHashSet(int capacity) => new HashSet<T>(capacity, GetComparer(StringComparison.CurrentCulture));

        internal override void AppendValuesToHashSet(object values, int count)
        {
            var set = (HashSet<T>)values;
            for (var row = 0; row < count; row++)
                set.Add(GetValue(row));
        }

        internal override int GetHashSetCount(object values) => ((HashSet<T>)values).Count;

        internal override void RemoveDefaultValuesInHashSet(object values)
        {
            if (values is HashSet<T> set)
                set.RemoveWhere(value => value == null || IsDefault(value));

            RowValues?.RemoveAll(value => value == null || IsDefault(value));
        }

        internal override void AppendValues(object values)
        {
            if (RowValues == null)
                RowValues = new List<T>();

            foreach (var value in (IEnumerable)values)
            {
                if (value is T typed)
                    RowValues.Add(typed);
            }
        }

        public override IEnumerable<int> FindDuplicateRows(int rowCount, StringComparison comparison = StringComparison.CurrentCulture)
        {
            return GroupRowsCore(Enumerable.Range(0, rowCount), comparison).Where(group => group.Count > 1).SelectMany(group => group);
        }

        internal override IEnumerable<int[]> GroupRows(ICollection<int> rows, StringComparison comparison)
        {
            return GroupRowsCore(rows, comparison).Select(group => group.ToArray());
        }

        private List<List<int>> GroupRowsCore(IEnumerable<int> rows, StringComparison comparison)
        {
            var groups = new List<List<int>>();
            var groupByValue = new Dictionary<T, List<int>>(GetComparer(comparison));
            List<int> nullGroup = null;
            foreach (var row in rows)
            {
                var value = GetValue(row);
                List<int> group;
                if (value == null)
                {
                    group = nullGroup ?? (nullGroup = new List<int>());
                }
                else if (!groupByValue.TryGetValue(value, out group))
                {
                    group = new List<int>();
                    groupByValue.Add(value, group);
                }

                if (group.Count == 0)
                    groups.Add(group);

                group.Add(row);
            }

            return groups;
        }

        /// <summary>
        /// Strings compare as the comparison says, byte arrays by content, other values by their own equality.
        /// </summary>
        private static IEqualityComparer<T> GetComparer(StringComparison comparison)
        {
            if (typeof(T) == typeof(string))
            {
                StringComparer comparer;
                switch (comparison)
                {
                    case StringComparison.CurrentCultureIgnoreCase: comparer = StringComparer.CurrentCultureIgnoreCase; break;
                    case StringComparison.InvariantCulture: comparer = StringComparer.InvariantCulture; break;
                    case StringComparison.InvariantCultureIgnoreCase: comparer = StringComparer.InvariantCultureIgnoreCase; break;
                    case StringComparison.Ordinal: comparer = StringComparer.Ordinal; break;
                    case StringComparison.OrdinalIgnoreCase: comparer = StringComparer.OrdinalIgnoreCase; break;
                    default: comparer = StringComparer.CurrentCulture; break;
                }

                return (IEqualityComparer<T>)(object)comparer;
            }

            if (typeof(T) == typeof(byte[]))
                return (IEqualityComparer<T>)(object)ByteArrayComparer.Instance;

            return EqualityComparer<T>.Default;
        }
    }
}
