/*
 * Builds typed value fields from one row of a dynamic in-memory table and appends them to a query
 * that collects value fields. Each public extension method resolves the field name through the
 * query's database naming, then builds a ValueField with CreateField, passes it to AddFieldCore,
 * and returns the same query so calls can be chained. CreateField chooses the array, nullable or
 * plain builder. Each builder switches on the column's own dynamic type or, when a mapped
 * TableInfo field is given, on that field's type. It then casts the column to its concrete class
 * and reads the value at the row index. Combinations with no matching case throw
 * NotSupportedException.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class DynamicColumnValueFieldsFluentApi
	{
		/// <summary>
		/// Adds one field for the given row. An explicit name replaces the column's name, and
		/// whichever is used still passes through the database's naming before it becomes the field
		/// name.
		/// </summary>
		public static TQuery AddField<TQuery>(this TQuery query, DynamicDataColumn dataColumn, int rowIndex, string name = null)
			where TQuery : ValueFieldsDMLQuery
		{
			if (dataColumn is null)
				throw new ArgumentNullException(nameof(dataColumn));

			// For example, name "Total" on a column named "Amount" yields GetName("Total"), and a
			// null name yields GetName("Amount").
			string fieldName = query.Database.Naming.GetName(name ?? dataColumn.Name);
			query.AddFieldCore(CreateField(fieldName, dataColumn, rowIndex));

			return query;
		}

		/// <summary>
		/// Same as the string overload, except the field name comes from the enum value through
		/// GetName&lt;TEnum&gt;, so the column's own name plays no part in naming.
		/// </summary>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query, DynamicDataColumn dataColumn, int rowIndex, TEnum name)
			where TQuery : ValueFieldsDMLQuery
			where TEnum : Enum
		{
			if (dataColumn is null)
				throw new ArgumentNullException(nameof(dataColumn));

			string fieldName = query.Database.Naming.GetName<TEnum>(name);
			query.AddFieldCore(CreateField(fieldName, dataColumn, rowIndex));

			return query;
		}

		/// <summary>
		/// Adds one field per column in the order the table lists them, all read from the same row
		/// index. A table with no columns adds nothing and returns the query unchanged.
		/// </summary>
		public static TQuery AddFields<TQuery>(this TQuery query, DynamicDataTable dataTable, int rowIndex)
			where TQuery : ValueFieldsDMLQuery
		{
			if (dataTable is null)
				throw new ArgumentNullException(nameof(dataTable));

			foreach (DynamicDataColumn dataColumn in dataTable.Columns)
			{
				string fieldName = query.Database.Naming.GetName(dataColumn.Name);
				query.AddFieldCore(CreateField(fieldName, dataColumn, rowIndex));
			}

			return query;
		}

		/// <summary>
		/// Like the overload above, but each column is looked up in the table schema so that a
		/// matched field's declared type, not the column's dynamic type, chooses the value field
		/// class.
		/// </summary>
		public static TQuery AddFields<TQuery>(this TQuery query, DynamicDataTable dataTable, int rowIndex, TableInfo table)
			where TQuery : ValueFieldsDMLQuery
		{
			if (dataTable is null)
				throw new ArgumentNullException(nameof(dataTable));

			foreach (DynamicDataColumn dataColumn in dataTable.Columns)
			{
				// The emitted name is the naming-converted one.
				string fieldName = query.Database.Naming.GetName(dataColumn.Name);
				// The lookup uses the raw column name, not the converted name. A column without a
				// schema match falls back to the type-only builder instead of failing.
				if (table.TryGetField(dataColumn.Name, out FieldInfo field))
					query.AddFieldCore(CreateField(fieldName, dataColumn, rowIndex, field));
				else
					query.AddFieldCore(CreateField(fieldName, dataColumn, rowIndex));
			}

			return query;
		}

		/// <summary>
		/// Dispatches on the column's own kind and type; no schema information is involved here.
		/// </summary>
		private static ValueField CreateField(string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			// IsArray is tested before IsNullable, so a column flagged as both is built as an
			// array field.
			if (dataColumn.IsArray)
				return CreateArrayFieldCore(name, dataColumn, rowIndex);
			if (dataColumn.IsNullable)
				return CreateNullableFieldCore(name, dataColumn, rowIndex);
			return CreateFieldCore(name, dataColumn, rowIndex);
		}

		/// <summary>
		/// Same branching order as the overload above, but the chosen builder takes its type from
		/// the mapped field.
		/// </summary>
		private static ValueField CreateField(string name, DynamicDataColumn dataColumn, int rowIndex, FieldInfo field)
		{
			if (dataColumn.IsArray)
				return CreateArrayFieldCore(name, dataColumn, rowIndex, field);
			if (dataColumn.IsNullable)
				return CreateNullableFieldCore(name, dataColumn, rowIndex, field);
			return CreateFieldCore(name, dataColumn, rowIndex, field);
		}

		/// <summary>
		/// Every cast relies on the column's runtime class matching its Type value; a mismatch
		/// surfaces as InvalidCastException, not NotSupportedException.
		/// </summary>
		private static ValueField CreateFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			switch (dataColumn.Type)
			{
				case DynamicDataType.Boolean:
					// GetValue takes rowIndex by ref, but rowIndex is a by-value parameter of this
					// method, so any change GetValue makes to it stays inside this call and never
					// reaches the caller.
					return new BoolValueField(name, ((BooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Byte:
					return new ByteValueField(name, ((ByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int16:
					return new ShortValueField(name, ((Int16DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int32:
					return new IntValueField(name, ((Int32DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int64:
					return new LongValueField(name, ((Int64DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Single:
					return new FloatValueField(name, ((SingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Double:
					return new DoubleValueField(name, ((DoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Decimal:
					return new DecimalValueField(name, ((DecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.String:
					return new StringValueField(name, ((StringDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.DateTime:
					return new DateTimeValueField(name, ((DateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Guid:
					return new GuidValueField(name, ((GuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					// The message carries the column's CLR type name, which identifies the
					// unsupported column class.
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}

		/// <summary>
		/// The schema type picks the value field class, but the column must still be the matching
		/// concrete class. For example, a field typed Int over an Int64 column fails the cast to
		/// Int32DynamicDataColumn.
		/// </summary>
		private static ValueField CreateFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex, FieldInfo field)
		{
			switch (field.Type)
			{
				case DataTypes.Bool:
					return new BoolValueField(name, ((BooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Byte:
					return new ByteValueField(name, ((ByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Short:
					return new ShortValueField(name, ((Int16DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Int:
					return new IntValueField(name, ((Int32DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Long:
					return new LongValueField(name, ((Int64DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Float:
					return new FloatValueField(name, ((SingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Double:
					return new DoubleValueField(name, ((DoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Decimal:
					return new DecimalValueField(name, ((DecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.String:
					return new StringValueField(name, ((StringDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.DateTime:
					return new DateTimeValueField(name, ((DateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				// Date and Time have no dynamic column type of their own; both read from a
				// DateTime column and differ only in the value field class they produce.
				case DataTypes.Date:
					return new DateValueField(name, ((DateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Time:
					return new TimeValueField(name, ((DateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Guid:
					return new GuidValueField(name, ((GuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					// Thrown for a field type with no case here, such as ByteArray on a column
					// that is not an array; the message still names the column class rather than
					// the field type.
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}

		/// <summary>
		/// Nullable counterpart of the type-only builder; each case casts to the Nullable column
		/// class of the same type.
		/// </summary>
		private static ValueField CreateNullableFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			switch (dataColumn.Type)
			{
				case DynamicDataType.Boolean:
					return new NullableBoolValueField(name, ((NullableBooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Byte:
					return new NullableByteValueField(name, ((NullableByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int16:
					return new NullableShortValueField(name, ((NullableInt16DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int32:
					return new NullableIntValueField(name, ((NullableInt32DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Int64:
					return new NullableLongValueField(name, ((NullableInt64DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Single:
					return new NullableFloatValueField(name, ((NullableSingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Double:
					return new NullableDoubleValueField(name, ((NullableDoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Decimal:
					return new NullableDecimalValueField(name, ((NullableDecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.String:
					// Strings use the same StringValueField for nullable and non-nullable columns,
					// so only the column class differs from the non-nullable builder.
					return new StringValueField(name, ((NullableStringDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.DateTime:
					return new NullableDateTimeValueField(name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DynamicDataType.Guid:
					return new NullableGuidValueField(name, ((NullableGuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}

		/// <summary>
		/// Nullable counterpart of the schema-driven builder, including the Date and Time mappings
		/// from a nullable DateTime column.
		/// </summary>
		private static ValueField CreateNullableFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex, FieldInfo field)
		{
			switch (field.Type)
			{
				case DataTypes.Bool:
					return new NullableBoolValueField(name, ((NullableBooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Byte:
					return new NullableByteValueField(name, ((NullableByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Short:
					return new NullableShortValueField(name, ((NullableInt16DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Int:
					return new NullableIntValueField(name, ((NullableInt32DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Long:
					return new NullableLongValueField(name, ((NullableInt64DynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Float:
					return new NullableFloatValueField(name, ((NullableSingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Double:
					return new NullableDoubleValueField(name, ((NullableDoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Decimal:
					return new NullableDecimalValueField(name, ((NullableDecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.String:
					// As in the type-only nullable builder, a nullable string column still
					// produces a plain StringValueField.
					return new StringValueField(name, ((NullableStringDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.DateTime:
					return new NullableDateTimeValueField(name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Date:
					return new NullableDateValueField(name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Time:
					return new NullableTimeValueField(name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				case DataTypes.Guid:
					return new NullableGuidValueField(name, ((NullableGuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}

		/// <summary>
		/// Byte is the only array element type handled here; an array column of any other type
		/// throws.
		/// </summary>
		private static ValueField CreateArrayFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			switch (dataColumn.Type)
			{
				case DynamicDataType.Byte:
					return new ByteArrayValueField(name, ((ByteArrayDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}

		/// <summary>
		/// Only a ByteArray schema type is accepted for an array column. Any other mapped type,
		/// even one matching the element type such as Byte, reaches the default case.
		/// </summary>
		private static ValueField CreateArrayFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex, FieldInfo field)
		{
			switch (field.Type)
			{
				case DataTypes.ByteArray:
					// The cast requires the column to be a ByteArrayDynamicDataColumn regardless
					// of its declared element type.
					return new ByteArrayValueField(name, ((ByteArrayDynamicDataColumn)dataColumn).GetValue(ref rowIndex));
				default:
					throw new NotSupportedException(dataColumn.GetType().FullName);
			}
		}
	}
}
