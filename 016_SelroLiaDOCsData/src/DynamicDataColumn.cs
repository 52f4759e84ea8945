/*
 * Holds a named table of typed columns that share one row count. Callers add and reject rows
 * inside a BeginChanges/EndChanges bracket, and the table converts to and from
 * System.Data.DataTable. Columns come from typed Add and Insert methods that hand each one the
 * table's row capacity hint, and every cell is read or written per row through the columns'
 * wrapped accessors. A column may store fewer values than RowCount and carries a fallback value,
 * so row removal, conversion and the text dump each check how many values a column really holds.
 * The column classes at the end only fix the element type of the struct and string column bases.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public partial class DynamicDataTable
	{
		/// <summary>
		/// Indexes of rows rejected since BeginChanges; null outside a change bracket, which is
		/// exactly what Changing reports. Being a set, rejecting the same row twice counts once
		/// when EndChanges shrinks RowCount.
		/// </summary>
		private HashSet<int> _notActualRows;
		/// <summary>
		/// Backing store for Tags, created on first access.
		/// </summary>
		private Dictionary<string, object> _tags;

		/// <summary>
		/// Row capacity hint passed to every column built by the Add and Insert methods; the
		/// Capacity setter clamps negative values to 0.
		/// </summary>
		private int _capacity = 4;

		/// <summary>
		/// A null, empty or whitespace name throws ArgumentNullException; a null column list is
		/// replaced by an empty one, so Columns starts non-null.
		/// </summary>
		public DynamicDataTable(string name, List<DynamicDataColumn> columns = null)
		{
			if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

			Name = name;
			Columns = columns ?? new List<DynamicDataColumn>();
		}

		/// <summary>
		/// A table that expects columnCount columns (the capacity of its column list).
		/// </summary>
		public DynamicDataTable(string name, int columnCount, List<DynamicDataColumn> columns = null)
			: this(name, columns ?? new List<DynamicDataColumn>(Math.Max(0, columnCount)))
		{
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Name { get; set; }
		/// <summary>
		/// With EmitDefaultValue false, a table with zero rows leaves RowCount out of the
		/// serialized output.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int RowCount { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual List<DynamicDataColumn> Columns { get; set; }

		/// <summary>
		/// Never reports less than RowCount: with _capacity 4 and RowCount 10 the getter returns
		/// 10, while new columns still get 4 because the Add methods read the field.
		/// </summary>
		public int Capacity
		{
			get => Math.Max(RowCount, _capacity);
			set => _capacity = Math.Max(0, value);
		}
		public bool Changing => _notActualRows != null;

		public Dictionary<string, object> Tags => _tags ?? (_tags = new Dictionary<string, object>());

		/// <summary>
		/// Name matching here and in Find and IndexOf is ordinal and case-sensitive; a null Columns
		/// list gives false, null or -1 instead of throwing.
		/// </summary>
		public bool ContainsColumn(string name) => Columns?.Any(c => c.Name == name) == true;

		public DynamicDataColumn Find(string name) => Columns?.FirstOrDefault(t => t.Name == name);

		/// <summary>
		/// Looks the column up by the string that EnumToString produces for the enum value, with
		/// the same exact match.
		/// </summary>
		public DynamicDataColumn Find<TEnum>(TEnum name) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			string columnName = name.EnumToString();

			return Columns?.FirstOrDefault(t => t.Name == columnName);
		}

		/// <summary>
		/// Only columns deriving from DynamicDataColumn&lt;T&gt; are searched, so a column with the
		/// right name but another element type yields null.
		/// </summary>
		public DynamicDataColumn<T> Find<T>(string name) => Columns?.OfType<DynamicDataColumn<T>>().FirstOrDefault(t => t.Name == name);

		public int IndexOf(string name) => Columns?.FindIndex(t => t.Name == name) ?? -1;

		public override string ToString() => $"{Name} Columns: {Columns?.Count} RowCount: {RowCount}";

		#region Change

		/// <summary>
		/// Opens a change bracket; a second call before EndChanges throws
		/// InvalidOperationException, so every call needs exactly one matching EndChanges.
		/// </summary>
		public void BeginChanges()
		{
			if (_notActualRows != null) throw new InvalidOperationException();
			_notActualRows = new HashSet<int>();
		}

		/// <summary>
		/// Appends a row by raising RowCount only, touching no column storage; the returned index
		/// is the old count, so RowCount 3 returns 3 and leaves 4.
		/// </summary>
		public int AddRow()
		{
			int index = RowCount;
			RowCount = RowCount + 1;
			return index;
		}
		/// <summary>
		/// Marks a row for removal at EndChanges; it must be called inside a bracket, because
		/// outside one the set is null.
		/// </summary>
		public void RejectRow(int row)
		{
			_notActualRows.Add(row);
		}

		public void EndChanges()
		{
			if (_notActualRows == null) throw new InvalidOperationException("Not editing state");

			// When Columns is null the table is emptied outright, whether or not any rows were
			// rejected.
			if (Columns == null) RowCount = 0;
			else if (_notActualRows.Count > 0)
			{
				// Rows go from the highest index down so a removal never shifts a position still
				// waiting to be removed: rejecting {1, 3} out of 5 rows removes 3, then 1, leaving
				// old rows 0, 2, 4 and RowCount 3.
				foreach (int row in _notActualRows.OrderByDescending(r => r))
				{
					foreach (DynamicDataColumn column in Columns)
					{
						var values = column.GetWrappedRowValues();
						// A column can store fewer values than RowCount; a rejected row past its
						// stored list has nothing to remove in that column.
						if (values != null && values.Count > row) values.RemoveAt(row);
					}
				}

				RowCount -= _notActualRows.Count;
			}

			_notActualRows = null;
		}
		#endregion

		#region Add Columns
		/// <summary>
		/// Builds the column from a runtime Type through the DynamicDataColumn.Create factory,
		/// passing the nullable flag and the capacity hint.
		/// </summary>
		public DynamicDataColumn AddColumn(string name, Type type, bool nullable = false) => AddColumn(DynamicDataColumn.Create(name, type, _capacity, nullable));

		/// <summary>
		/// For TType int? the type is unwrapped to int and nullable is set, so the factory gets the
		/// same arguments as AddColumn(name, typeof(int), true); the cast throws
		/// InvalidCastException if the returned column is not a DynamicDataColumn&lt;TType&gt;.
		/// </summary>
		public DynamicDataColumn<TType> AddColumn<TType>(string name)
		{
			var t = typeof(TType);
			bool nullable = t.IsNullable();
			if (nullable) t = t.GetGenericArguments()[0];

			return (DynamicDataColumn<TType>)AddColumn(DynamicDataColumn.Create(name, t, _capacity, nullable));
		}

		/// <summary>
		/// Each typed Add method builds its concrete column with the _capacity hint and appends it
		/// to the end of Columns.
		/// </summary>
		public BooleanDynamicDataColumn AddBooleanColumn(string name) => AddColumn(new BooleanDynamicDataColumn(name, _capacity));
		public NullableBooleanDynamicDataColumn AddNullableBooleanColumn(string name) => AddColumn(new NullableBooleanDynamicDataColumn(name, _capacity));

		public CharDynamicDataColumn AddCharColumn(string name) => AddColumn(new CharDynamicDataColumn(name, _capacity));
		public NullableCharDynamicDataColumn AddNullableCharColumn(string name) => AddColumn(new NullableCharDynamicDataColumn(name, _capacity));

		public SByteDynamicDataColumn AddSByteColumn(string name) => AddColumn(new SByteDynamicDataColumn(name, _capacity));
		public NullableSByteDynamicDataColumn AddNullableSByteColumn(string name) => AddColumn(new NullableSByteDynamicDataColumn(name, _capacity));

		public ByteDynamicDataColumn AddByteColumn(string name) => AddColumn(new ByteDynamicDataColumn(name, _capacity));
		public NullableByteDynamicDataColumn AddNullableByteColumn(string name) => AddColumn(new NullableByteDynamicDataColumn(name, _capacity));

		public Int16DynamicDataColumn AddInt16Column(string name) => AddColumn(new Int16DynamicDataColumn(name, _capacity));
		public NullableInt16DynamicDataColumn AddNullableInt16Column(string name) => AddColumn(new NullableInt16DynamicDataColumn(name, _capacity));

		public UInt16DynamicDataColumn AddUInt16Column(string name) => AddColumn(new UInt16DynamicDataColumn(name, _capacity));
		public NullableUInt16DynamicDataColumn AddNullableUInt16Column(string name) => AddColumn(new NullableUInt16DynamicDataColumn(name, _capacity));

		public Int32DynamicDataColumn AddInt32Column(string name) => AddColumn(new Int32DynamicDataColumn(name, _capacity));
		public NullableInt32DynamicDataColumn AddNullableInt32Column(string name) => AddColumn(new NullableInt32DynamicDataColumn(name, _capacity));

		public UInt32DynamicDataColumn AddUInt32Column(string name) => AddColumn(new UInt32DynamicDataColumn(name, _capacity));
		public NullableUInt32DynamicDataColumn AddNullableUInt32Column(string name) => AddColumn(new NullableUInt32DynamicDataColumn(name, _capacity));

		public Int64DynamicDataColumn AddInt64Column(string name) => AddColumn(new Int64DynamicDataColumn(name, _capacity));
		public NullableInt64DynamicDataColumn AddNullableInt64Column(string name) => AddColumn(new NullableInt64DynamicDataColumn(name, _capacity));

		public UInt64DynamicDataColumn AddUInt64Column(string name) => AddColumn(new UInt64DynamicDataColumn(name, _capacity));
		public NullableUInt64DynamicDataColumn AddNullableUInt64Column(string name) => AddColumn(new NullableUInt64DynamicDataColumn(name, _capacity));


		public SingleDynamicDataColumn AddSingleColumn(string name) => AddColumn(new SingleDynamicDataColumn(name, _capacity));
		public NullableSingleDynamicDataColumn AddNullableSingleColumn(string name) => AddColumn(new NullableSingleDynamicDataColumn(name, _capacity));

		public DoubleDynamicDataColumn AddDoubleColumn(string name) => AddColumn(new DoubleDynamicDataColumn(name, _capacity));
		public NullableDoubleDynamicDataColumn AddNullableDoubleColumn(string name) => AddColumn(new NullableDoubleDynamicDataColumn(name, _capacity));

		public DecimalDynamicDataColumn AddDecimalColumn(string name) => AddColumn(new DecimalDynamicDataColumn(name, _capacity));
		public NullableDecimalDynamicDataColumn AddNullableDecimalColumn(string name) => AddColumn(new NullableDecimalDynamicDataColumn(name, _capacity));

		public StringDynamicDataColumn AddStringColumn(string name) => AddColumn(new StringDynamicDataColumn(name, _capacity));
		public NullableStringDynamicDataColumn AddNullableStringColumn(string name) => AddColumn(new NullableStringDynamicDataColumn(name, _capacity));

		public DateTimeDynamicDataColumn AddDateTimeColumn(string name) => AddColumn(new DateTimeDynamicDataColumn(name, _capacity));
		public NullableDateTimeDynamicDataColumn AddNullableDateTimeColumn(string name) => AddColumn(new NullableDateTimeDynamicDataColumn(name, _capacity));

		public TimeSpanDynamicDataColumn AddTimeSpanColumn(string name) => AddColumn(new TimeSpanDynamicDataColumn(name, _capacity));
		public NullableTimeSpanDynamicDataColumn AddNullableTimeSpanColumn(string name) => AddColumn(new NullableTimeSpanDynamicDataColumn(name, _capacity));

		public GuidDynamicDataColumn AddGuidColumn(string name) => AddColumn(new GuidDynamicDataColumn(name, _capacity));
		public NullableGuidDynamicDataColumn AddNullableGuidColumn(string name) => AddColumn(new NullableGuidDynamicDataColumn(name, _capacity));

		public ByteArrayDynamicDataColumn AddByteArrayColumn(string name) => AddColumn(new ByteArrayDynamicDataColumn(name, _capacity));

		/// <summary>
		/// Inserts the column at the given position of Columns, before the column that stood there.
		/// </summary>
		public Int32DynamicDataColumn InsertInt32Column(int index, string name) => InsertColumn(index, new Int32DynamicDataColumn(name, _capacity));
		public GuidDynamicDataColumn InsertGuidColumn(int index, string name) => InsertColumn(index, new GuidDynamicDataColumn(name, _capacity));

		/// <summary>
		/// Shared by the Insert methods; returns the same instance with its concrete type. Columns
		/// must be non-null, and index must lie in 0..Count as List.Insert requires.
		/// </summary>
		private TColumn InsertColumn<TColumn>(int index, TColumn column) where TColumn : DynamicDataColumn
		{
			Columns.Insert(index, column);
			return column;
		}

		/// <summary>
		/// Shared by every Add method; appends and returns the column typed as passed, and needs a
		/// non-null Columns list.
		/// </summary>
		private TColumn AddColumn<TColumn>(TColumn column) where TColumn : DynamicDataColumn
		{
			Columns.Add(column);
			return column;
		}
		#endregion

		/// <summary>
		/// Copies the table into a new DataTable with the same name: one DataColumn per non-null
		/// column, then RowCount rows read through each column's wrapped getter.
		/// </summary>
		public DataTable ConvertToDataTable()
		{
			{
				var t = new DataTable(Name);
				// BeginLoadData suspends notifications, index maintenance and constraint checks
				// until EndLoadData, so the rows are added as one bulk load.
				t.BeginLoadData();
				if (Columns != null)
				{
					// Null entries are skipped; the filtered copy is made only when one exists,
					// keeping the column list and each row's value array index-aligned.
					List<DynamicDataColumn> columns = Columns.Any(c => c == null) ? Columns.Where(c => c != null).ToList() : Columns;

					int columnCount = columns.Count;

					foreach (DynamicDataColumn column in columns)
					{
						Type type = column.DataType;
						object defaultValue;
						// DataColumn does not accept Nullable<T> as its type, so a generic
						// DataType such as Nullable<Int32> becomes Int32 with DBNull as its
						// default; other types take the helper's default, or DBNull when that is
						// null.
						if (type.IsGenericType)
						{
							type = type.GetGenericArguments()[0];
							defaultValue = DBNull.Value;
						}
						else
						{
							defaultValue = ObjectHelper.GetDefaultValue(type) ?? DBNull.Value;
						}
						var dataColumn = t.Columns.Add(column.Name, type);
						dataColumn.DefaultValue = defaultValue;

						// Every column except byte[] is written as an XML attribute when the
						// DataTable is serialized to XML; byte[] keeps the element mapping.
						if (type != typeof(byte[])) dataColumn.ColumnMapping = MappingType.Attribute;
					}

					for (int row = 0; row < RowCount; row++)
					{
						var values = new object[columnCount];

						for (int index = 0; index < columnCount; index++)
						{
							var value = columns[index].GetWrappedValue(row);
							// Null becomes DBNull, the value DataTable uses for a missing cell.
							values[index] = value != null ? value : DBNull.Value;
						}

						t.Rows.Add(values);
					}
				}
				t.EndLoadData();

				return t;
			}
		}

		/// <summary>
		/// Returns null for null input. A column is flagged nullable when any row holds DBNull in
		/// it, which scans every row once per column; values are then copied row by row with DBNull
		/// turned back into null.
		/// </summary>
		public static DynamicDataTable ConvertFrom(DataTable dataTable)
		{
			if (dataTable == null) return null;

			int columnCount = dataTable.Columns.Count;
			int rowCount = dataTable.Rows.Count;

			var columns = new List<DynamicDataColumn>(columnCount);
			foreach (DataColumn dataColumn in dataTable.Columns)
			{
				bool nullable = dataTable.Rows.OfType<DataRow>().Any(r => r[dataColumn] == DBNull.Value);

				// The source row count is the capacity hint, so each column's storage is sized for
				// every row up front.
				var column = DynamicDataColumn.Create(dataColumn.ColumnName, dataColumn.DataType, rowCount, nullable);

				columns.Add(column);
			}

			for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
			{
				var row = dataTable.Rows[rowIndex];

				for (int colIndex = 0; colIndex < columnCount; colIndex++)
				{
					var dataColumn = dataTable.Columns[colIndex];
					var column = columns[colIndex];

					object dataValue = row[dataColumn];
					if (dataValue == DBNull.Value) dataValue = null;

					column.SetWrappedValue(rowIndex, dataValue);
				}
			}

			// The constructor rejects a null, empty or whitespace TableName with
			// ArgumentNullException.
			return new DynamicDataTable(dataTable.TableName, columns) { RowCount = rowCount };
		}

		/// <summary>
		/// Returns the text dump built by the overload below in a fresh builder.
		/// </summary>
		public string GetDataVisualization()
		{
			var builder = new StringBuilder(1024);

			GetDataVisualization(builder);

			return builder.ToString();
		}

		/// <summary>
		/// Appends a header line, then one line per column giving its padded name, type, OPT state,
		/// fallback value, stored row count and values; a null Columns list or a null column gets a
		/// single marker line.
		/// </summary>
		internal void GetDataVisualization(StringBuilder builder)
		{
			builder.AppendLine($"Table: '{Name}' Rows: {RowCount} Capacity: {Capacity} Changing: {Changing}");

			if (Columns == null)
			{
				builder.AppendLine("    Null columns");
				return;
			}

			foreach (var column in Columns)
			{
				if (column == null) { builder.AppendLine("    Null column"); continue; }

				// Generic types print as their argument plus '?', so Nullable<Int32> shows as
				// 'Int32?'.
				string dataType = column.DataType.IsGenericType ? column.DataType.GetGenericArguments()[0].Name + "?" : column.DataType.Name;
				var rowValues = column.GetWrappedRowValues();
				var fallbackValue = column.GetWrappedFallbackValue();
				string fallback = fallbackValue == null ? "null" : $"'{fallbackValue}'";
				// Pads the quoted name toward 12 characters: 'Id' gets 10 spaces, while names of
				// 12 or more get none. The type name below is padded to 10 the same way.
				string spaceCount = string.Concat(Enumerable.Range(1, Math.Max(0, 12 - (column.Name?.Length ?? 0))).Select(i => " "));

				if (dataType.Length < 10) dataType = dataType + string.Concat(Enumerable.Range(0, 10 - dataType.Length).Select(i => " "));

				// OPT marks a column storing no values or fewer values than RowCount.
				string state = rowValues == null || rowValues.Count < RowCount ? "OPT" : "   ";

				if (rowValues == null)
				{
					builder.Append($"    Column: '{column.Name}'{spaceCount} {dataType} {state}")
						.AppendLine($" FallbackValue: {fallback} Real rows: null\t");
				}
				else
				{
					string values = rowValues.Count == 0 ? null : string.Join(" | ", column.GetWrappedRowValues().Cast<object>());

					builder.Append($"    Column: '{column.Name}'{spaceCount} {dataType} {state}")
					.AppendLine($" FallbackValue: {fallback} Real rows: {rowValues.Count}\t Values: {values}");
				}
			}
		}
		/// <summary>
		/// Each non-null column runs CleanBottom, then OptimizeFallbackValue with the table's
		/// RowCount, then SetNullRowsIfEmpty, in that order; with zero rows only the last step
		/// runs.
		/// </summary>
		public void Optimize()
		{
			if (Columns == null) return;

			if (RowCount == 0)
			{
				foreach (DynamicDataColumn column in Columns.Where(c => c != null)) column.SetNullRowsIfEmpty();
			}
			else
			{
				foreach (DynamicDataColumn column in Columns.Where(c => c != null))
				{
					column.CleanBottom();
					column.OptimizeFallbackValue(RowCount);
					column.SetNullRowsIfEmpty();
				}
			}
		}
	}

	/// <summary>
	/// Each column class fixes the element type and forwards the name and row capacity hint to its
	/// struct or nullable-struct base.
	/// </summary>
	[DataContract]
	public class Int16DynamicDataColumn : StructDynamicDataColumn<Int16>
	{
		public Int16DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableInt16DynamicDataColumn : NullableStructDynamicDataColumn<Int16>
	{
		public NullableInt16DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class Int32DynamicDataColumn : StructDynamicDataColumn<Int32>
	{
		public Int32DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		/// <summary>
		/// Among the columns below, only Int32, Int64, Single and Guid override a typed getter.
		/// Each hands its stored rows and fallback value to the shared helper, and sealing stops
		/// subclasses from replacing it.
		/// </summary>
		public sealed override Int32 GetInt32Value(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue);
	}
	[DataContract]
	public class NullableInt32DynamicDataColumn : NullableStructDynamicDataColumn<Int32>
	{
		public NullableInt32DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class Int64DynamicDataColumn : StructDynamicDataColumn<Int64>
	{
		public Int64DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		public sealed override Int64 GetInt64Value(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue);
	}
	[DataContract]
	public class NullableInt64DynamicDataColumn : NullableStructDynamicDataColumn<Int64>
	{
		public NullableInt64DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class SByteDynamicDataColumn : StructDynamicDataColumn<SByte>
	{
		public SByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableSByteDynamicDataColumn : NullableStructDynamicDataColumn<SByte>
	{
		public NullableSByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class SingleDynamicDataColumn : StructDynamicDataColumn<Single>
	{
		public SingleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		public sealed override Single GetSingleValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue);
	}
	[DataContract]
	public class NullableSingleDynamicDataColumn : NullableStructDynamicDataColumn<Single>
	{
		public NullableSingleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class StringDynamicDataColumn : DynamicDataColumnWithFallbackValue<String>
	{
		public StringDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		/// <summary>
		/// An empty string is stored as a null fallback, so '' and null count as the same fallback.
		/// </summary>
		public override string FallbackValue { get => base.FallbackValue; set => base.FallbackValue = string.IsNullOrEmpty(value) ? null : value; }

		/// <summary>
		/// Reads pass string.Empty to the helper as the extra default, and writes test against
		/// IsDefault, which treats null and '' alike.
		/// </summary>
		public sealed override string GetValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue, string.Empty);
		public sealed override void SetValue(int row, string value) => SetValueCoreWithCheck(row, value, this.RowValues, this.FallbackValue, IsDefault);

		public sealed override object GetWrappedValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue, string.Empty);
		public sealed override void SetWrappedValue(int row, object value) => SetWrappedValueCoreWithCheck(row, value, this.RowValues, this.FallbackValue, IsDefault);

		public sealed override string GetStringValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue, string.Empty);

		protected sealed override bool Equals(String x, String y) => x == y;
		protected sealed override bool IsDefault(String value) => string.IsNullOrEmpty(value);
	}
	[DataContract]
	public class NullableStringDynamicDataColumn : DynamicDataColumnWithFallbackValue<String>
	{
		public NullableStringDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		/// <summary>
		/// Unlike the non-nullable string column, no string.Empty default is passed and IsDefault
		/// counts only null, so an empty string is kept as a value of its own.
		/// </summary>
		public sealed override string GetStringValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue);

		protected sealed override bool Equals(String x, String y) => x == y;
		protected sealed override bool IsDefault(String value) => value == null;
	}

	[DataContract]
	public class TimeSpanDynamicDataColumn : StructDynamicDataColumn<TimeSpan>
	{
		public TimeSpanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableTimeSpanDynamicDataColumn : NullableStructDynamicDataColumn<TimeSpan>
	{
		public NullableTimeSpanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class UInt16DynamicDataColumn : StructDynamicDataColumn<UInt16>
	{
		public UInt16DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableUInt16DynamicDataColumn : NullableStructDynamicDataColumn<UInt16>
	{
		public NullableUInt16DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class UInt32DynamicDataColumn : StructDynamicDataColumn<UInt32>
	{
		public UInt32DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableUInt32DynamicDataColumn : NullableStructDynamicDataColumn<UInt32>
	{
		public NullableUInt32DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class UInt64DynamicDataColumn : StructDynamicDataColumn<UInt64>
	{
		public UInt64DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
	[DataContract]
	public class NullableUInt64DynamicDataColumn : NullableStructDynamicDataColumn<UInt64>
	{
		public NullableUInt64DynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}

	[DataContract]
	public class GuidDynamicDataColumn : StructDynamicDataColumn<Guid>
	{
		public GuidDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }

		public sealed override Guid GetGuidValue(int row) => GetValueCoreWithFallbackValue(row, this.RowValues, this.FallbackValue);
	}
	[DataContract]
	public class NullableGuidDynamicDataColumn : NullableStructDynamicDataColumn<Guid>
	{
		public NullableGuidDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity) { }
	}
}
