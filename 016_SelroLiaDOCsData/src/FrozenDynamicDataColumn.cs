using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// A read-only snapshot of a column's row values, taken once after a table is received, so that
	/// readers of many rows (the client's loaders) read a plain array instead of the column's list
	/// and fallback rules. Rows past the stored ones read as the column's value for such rows.
	/// </summary>
	public abstract class FrozenDynamicDataColumn
	{
		protected FrozenDynamicDataColumn(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public abstract Type DataType { get; }

		public abstract object GetWrappedValue(ref int row);

		public object GetWrappedValue(int row) => GetWrappedValue(ref row);

		public abstract bool IsNull(ref int row);

		public override string ToString() => $"{Name} ({DataType.Name})";
	}

	/// <inheritdoc />
	public sealed class FrozenDynamicDataColumn<T> : FrozenDynamicDataColumn
	{
		private readonly T[] _values;
		private readonly T _tailValue;

		internal FrozenDynamicDataColumn(DynamicDataColumn<T> column)
			: base(column.Name)
		{
			int count = column.RowValues?.Count ?? 0;
			_values = new T[count];
			// Read through the column's own rules (fallback and default values of its kind).
			for (int row = 0; row < count; row++)
				_values[row] = column.GetValue(row);
			_tailValue = column.GetValue(count);
		}

		public override Type DataType => typeof(T);

		public int Count => _values.Length;

		public T GetValue(ref int row) => (uint)row < (uint)_values.Length ? _values[row] : _tailValue;

		public T GetValue(int row) => GetValue(ref row);

		/// <summary>
		/// The values of the first count rows, in row order (duplicates kept).
		/// </summary>
		public T[] GetValues(int count)
		{
			var result = new T[count];
			for (int row = 0; row < count; row++)
				result[row] = GetValue(ref row);

			return result;
		}

		/// <summary>
		/// Adds the values of the first count rows to the collection.
		/// </summary>
		public void AppendValues(ICollection<T> collection, int count)
		{
			for (int row = 0; row < count; row++)
				collection.Add(GetValue(ref row));
		}

		/// <summary>
		/// The value of the last of the first count rows, or the type's default when count is 0.
		/// </summary>
		public T GetLastOrDefaultValue(int count) => count > 0 ? GetValue(count - 1) : default;

		/// <summary>
		/// The distinct values of the first count rows (rows past the stored ones give the column's
		/// value for such rows), as DynamicDataColumn.GetNonRepeatingValues gives them.
		/// </summary>
		public ICollection<T> GetNonRepeatingValues(int count)
		{
			if (count < 0)
				throw new ArgumentException(nameof(count));

			var result = new HashSet<T>();
			for (int row = 0; row < count; row++)
				result.Add(GetValue(ref row));

			return result;
		}

		public override object GetWrappedValue(ref int row) => GetValue(ref row);

		public override bool IsNull(ref int row) => GetValue(ref row) == null;
	}

	public abstract partial class DynamicDataColumn
	{
		/// <summary>
		/// The column's rows as a read-only snapshot.
		/// </summary>
		public abstract FrozenDynamicDataColumn ToWrappedFrozen();
	}

	public abstract partial class DynamicDataColumn<T>
	{
		/// <summary>
		/// The column's rows as a read-only snapshot.
		/// </summary>
		public FrozenDynamicDataColumn<T> ToFrozen() => new FrozenDynamicDataColumn<T>(this);

		public sealed override FrozenDynamicDataColumn ToWrappedFrozen() => ToFrozen();
	}
}
