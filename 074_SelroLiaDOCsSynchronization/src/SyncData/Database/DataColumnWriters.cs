/*
 * Builds typed writers that store values of any runtime type into dynamic table columns of a fixed
 * element type. Create uses reflection to build a closed DataColumnWriter<T> for each column's
 * DataType and passes the column to its constructor. The non-generic base class lets callers keep
 * writers of different T in one list, in the same order as the table's columns. SetValue stores a
 * matching value as it is, null as default(T), and any other value after conversion. SetSyncValue
 * does the same while holding a lock on the column.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class DataColumnWriters
	{
		public static List<DataColumnWriter> Create(DynamicDataTable dataTable)
		{
			var result = new List<DataColumnWriter>(dataTable.Columns.Count);
			foreach (var dataColumn in dataTable.Columns)
			{
				result.Add(Create(dataColumn));
			}

			return result;
		}

		public static DataColumnWriter Create(DynamicDataColumn dataColumn)
		{
			// For a column whose DataType is int, this builds DataColumnWriter<int>, so the column
			// object must be a DynamicDataColumn<int> to match the constructor.
			return (DataColumnWriter) Activator.CreateInstance(typeof(DataColumnWriter<>).MakeGenericType(dataColumn.DataType), dataColumn);
		}
	}

	internal sealed class DataColumnWriter<T> : DataColumnWriter
	{
		private readonly DynamicDataColumn<T> _dataColumn;

		public DataColumnWriter(DynamicDataColumn<T> dataColumn)
		{
			_dataColumn = dataColumn ?? throw new ArgumentNullException(nameof(dataColumn));
		}

		public sealed override DynamicDataColumn DataColumn => _dataColumn;

		public sealed override void SetValue(int row, object value)
		{
			switch (value)
			{
				// A type pattern never matches null, so a null value always reaches the null case
				// below rather than this one.
				case T tValue:
					_dataColumn.SetValue(ref row, ref tValue);
					break;

				case null:
					var defaultValue = default(T);
					_dataColumn.SetValue(ref row, ref defaultValue);
					break;

				default:
					var convertedValue = Convert(value);
					_dataColumn.SetValue(ref row, ref convertedValue);
					break;
			}
		}

		public sealed override void SetSyncValue(int row, object value)
		{
			// Locking on the column object serializes writes through this method that target the
			// same column.
			lock (_dataColumn)
			{
				SetValue(row, value);
			}
		}

		private static T Convert(object value)
		{
			// A file info is replaced by its stream, so the conversion works on the stream itself.
			if (value is SyncDataFileInfo fileInfo)
				value = fileInfo.Stream;

			if (TypeHelper.TryConvert(value, typeof(T), out var result))
				return (T) result;

			// A failed conversion stores default(T) without throwing, so for an int column an
			// unconvertible value is written as 0.
			return default;
		}

		public override string ToString()
		{
			return _dataColumn.ToString();
		}
	}

	internal abstract class DataColumnWriter
	{
		public abstract DynamicDataColumn DataColumn { get; }

		public abstract void SetValue(int row, object value);

		public abstract void SetSyncValue(int row, object value);
	}
}
