/*
 * Converts an external database's structure between the mapper's DatabaseInfo and the service's
 * Schema, in both directions, along with the column types. ToServiceData copies a DatabaseInfo's
 * tables and their fields into Schema, Table and Column objects. Convert rebuilds a DatabaseInfo
 * from a received Schema. The two Convert overloads map the type enums one way and the other. A
 * round trip does not always give back the same types.
 */
using System.Linq;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SyncData.Model.Service
{
	/// <summary>
	/// Converts the mapper's database structure to the service's and back.
	/// </summary>
	public static class ServiceDataExtensions
	{
		public static Schema ToServiceData(this DatabaseInfo schema)
		{
			// Tables keep the order of schema.Tables, while each table's columns are sorted by
			// FieldInfo.Index, so a column's list position carries its field order.
			return new Schema
			{
				Name = schema.Name,
				ServerName = schema.ServerName,
				FileExtension = schema.FileExtension,
				SupportOffset = schema.SupportOffset,
				IsReadOnly = schema.IsReadOnly,
				Tables = schema.Tables.Select(t => new Table
				{
					Name = t.Name,
					Columns = t.Fields.OrderBy(f => f.Index).Select(f => f.ToServiceData()).ToList(),
				}).ToList(),
			};
		}

		public static Column ToServiceData(this FieldInfo field)
		{
			return new Column
			{
				Name = field.Name,
				Type = field.Type.Convert(),
				Nullable = field.Nullable,
				Size = field.Size,
				Precision = field.Precision,
			};
		}

		public static DatabaseInfo Convert(this Schema schema)
		{
			// IsReadOnly is not a constructor argument; it is set apart below.
			var result = new DatabaseInfo(schema.Name, schema.ServerName, schema.FileExtension, schema.SupportOffset);
			// With EmitDefaultValue=false, null lists are left out of the message and arrive as
			// null, so a missing Tables or Columns list counts as empty.
			foreach (var table in schema.Tables ?? Enumerable.Empty<Table>())
			{
				var tableInfo = result.AddTable(table.Name);
				// Fields are added in list order, which ToServiceData made the Index order.
				foreach (var column in table.Columns ?? Enumerable.Empty<Column>())
					tableInfo.AddField(column.Name, column.Type.Convert(), column.Nullable, column.Size, column.Precision);
			}

			// Read-only last: a read-only schema takes no tables.
			result.IsReadOnly = schema.IsReadOnly;
			return result;
		}

		/// <summary>
		/// Dates and times of day travel as date-times and time spans.
		/// </summary>
		public static ColumnTypes Convert(this DataTypes type)
		{
			switch (type)
			{
				case DataTypes.Bool: return ColumnTypes.Boolean;
				case DataTypes.Byte: return ColumnTypes.Byte;
				case DataTypes.Short: return ColumnTypes.Int16;
				case DataTypes.Int: return ColumnTypes.Int32;
				case DataTypes.Long: return ColumnTypes.Int64;
				case DataTypes.Float: return ColumnTypes.Single;
				case DataTypes.Double: return ColumnTypes.Double;
				case DataTypes.Decimal: return ColumnTypes.Decimal;
				case DataTypes.String: return ColumnTypes.String;
				case DataTypes.Guid: return ColumnTypes.Guid;
				case DataTypes.DateTime:
				case DataTypes.Date: return ColumnTypes.DateTime;
				case DataTypes.Time:
				case DataTypes.TimeSpan: return ColumnTypes.TimeSpan;
				case DataTypes.ByteArray: return ColumnTypes.ByteArray;
				// Any DataTypes value without a case, Unknown included, travels as
				// ColumnTypes.Unknown.
				default: return ColumnTypes.Unknown;
			}
		}

		/// <summary>
		/// Not the exact inverse: a Date column comes back as DateTime and a Time column as
		/// TimeSpan, and any ColumnTypes value without a case, Unknown included, becomes
		/// DataTypes.Unknown.
		/// </summary>
		public static DataTypes Convert(this ColumnTypes type)
		{
			switch (type)
			{
				case ColumnTypes.Boolean: return DataTypes.Bool;
				case ColumnTypes.Byte: return DataTypes.Byte;
				case ColumnTypes.Int16: return DataTypes.Short;
				case ColumnTypes.Int32: return DataTypes.Int;
				case ColumnTypes.Int64: return DataTypes.Long;
				case ColumnTypes.Single: return DataTypes.Float;
				case ColumnTypes.Double: return DataTypes.Double;
				case ColumnTypes.Decimal: return DataTypes.Decimal;
				case ColumnTypes.String: return DataTypes.String;
				case ColumnTypes.Guid: return DataTypes.Guid;
				case ColumnTypes.DateTime: return DataTypes.DateTime;
				case ColumnTypes.TimeSpan: return DataTypes.TimeSpan;
				case ColumnTypes.ByteArray: return DataTypes.ByteArray;
				default: return DataTypes.Unknown;
			}
		}
	}
}
