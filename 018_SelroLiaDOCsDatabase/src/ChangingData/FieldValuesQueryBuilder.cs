/*
 * Collects column values for insert or update statements and writes them out as SQL fragments. In
 * single-row mode Values maps each column to one value. After UseMultipleOptions, each column
 * instead maps to a List<object> with one entry per row, and row i is the i-th item of every list
 * in key order. Setters fill those lists and ValueTypes, which feeds PostgreSQL casts. The Build
 * helpers turn the lists into column lists, VALUES rows split into packets, or Oracle SELECT ...
 * FROM DUAL unions. CheckTableValues enforces that all lists have the same length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database.ChangingData
{
	public abstract class FieldValuesQueryBuilder : ChangingDataQueryBuilder, IIdentityDependentQuery
	{
		protected FieldValuesQueryBuilder(string table, DatabaseGateway database) : base(table, database)
		{
			Values = new Dictionary<string, object>();
		}

		/// <summary>
		/// Turning on multiple-row mode disables adding parameters, whatever the base class allows.
		/// </summary>
		public override bool CanAddParameter
		{
			get
			{
				return MultipleOptions == null && base.CanAddParameter;
			}
		}

		public virtual bool IsEmpty
		{
			get
			{
				return Values.Count == 0;
			}
		}

		public MultipleQueryOptions MultipleOptions { get; private set; }

		internal Dictionary<string, object> Values { get; set; }

		/// <summary>
		/// Only valid in multiple-row mode: each value is cast to List&lt;object&gt;, and a
		/// rowIndex past the end of any list throws.
		/// </summary>
		internal List<object> GetRowValues(int rowIndex)
		{
			return Values.Select(value => ((List<object>)value.Value)[rowIndex]).ToList();
		}

		internal List<string> GetRowValuesAsString(int rowIndex)
		{
			bool isPostgreSql = Database.DatabaseServer == DatabaseServerType.PostgreSql;
			return Values.Select(fieldValue =>
				{
					object valueObject = ((List<object>)fieldValue.Value)[rowIndex];
					string value = valueObject.ToString();

					if (isPostgreSql)
					{
						// ValueTypes only holds types given to the multiple-row setters, so a
						// column with no entry, or with one of the six excluded types, gets no
						// cast.
						if (ValueTypes?.TryGetValue(fieldValue.Key, out ParameterTypeId fieldTypeId) == true
							&& fieldTypeId != ParameterTypeId.Binary
							&& fieldTypeId != ParameterTypeId.Boolean
							&& fieldTypeId != ParameterTypeId.UniqueIdentifier
							&& fieldTypeId != ParameterTypeId.Int
							&& fieldTypeId != ParameterTypeId.BigInt
							&& fieldTypeId != ParameterTypeId.VarChar)
						{
							string typeString = "::" + fieldTypeId.GetDbType();
							// Negative numbers are parenthesised so the cast covers the signed
							// value: Decimal -2.5 becomes (-2.5) followed by :: and the GetDbType
							// name, while 2.5 gets the suffix directly.
							if ((fieldTypeId == ParameterTypeId.Decimal || fieldTypeId == ParameterTypeId.Float)
								&& double.TryParse(value, out double doubleValue) && doubleValue < 0)
							{
								return "(" + value + ")" + typeString;
							}
							else
							{
								return value + typeString;
							}
						}

						if (valueObject is string || (valueObject as EscapedValue)?.SourceValue is string)
						{
							// The leading N is dropped from a string value shaped like N'...'
							// whose second-to-last character is a space, so N'ab ' becomes 'ab '.
							if (value.Length > 3 && value[value.Length - 2] == ' ' && value[0] == 'N' && value[1] == '\'')
							{
								return value.Substring(1);
							}
						}
					}

					return value;
				}).ToList();
		}

		/// <summary>
		/// Created lazily by the multiple-row setters and stays null until one of them receives a
		/// parameterType.
		/// </summary>
		internal Dictionary<string, ParameterTypeId> ValueTypes { get; set; }

		public virtual FieldValuesQueryBuilder AddFieldFlag(string fieldName, object flag)
		{
			// The stored value is whatever SysFunc.AddFlag returns for the column name and flag
			// text, not the flag itself.
			SetFieldValue(fieldName, SysFunc.AddFlag(fieldName, flag.ToString()));
			return this;
		}
		public virtual FieldValuesQueryBuilder AddFieldFlag<TEnum>(TEnum fieldName, object flag) where TEnum : Enum
		{
			AddFieldFlag(Field(fieldName), flag);
			return this;
		}
		public virtual FieldValuesQueryBuilder RemoveFieldFlag(string fieldName, object flag)
		{
			SetFieldValue(fieldName, SysFunc.RemoveFlag(fieldName, flag.ToString()));
			return this;
		}
		public virtual FieldValuesQueryBuilder RemoveFieldFlag<TEnum>(TEnum fieldName, object flag) where TEnum : Enum
		{
			RemoveFieldFlag(Field(fieldName), flag);
			return this;
		}

		void IIdentityDependentQuery.SetFieldValue(string fieldName, object id)
		{
			SetFieldValue(fieldName, id);
		}
		public FieldValuesQueryBuilder SetFieldValue(string fieldName, object value, ParameterTypeId? parameterType = null)
		{
			// In multiple-row mode each call appends one row's value to the column's list; in
			// single mode it replaces the value and ignores parameterType.
			if (MultipleOptions != null)
			{
				// If the column already holds a non-list value, for example one set before
				// UseMultipleOptions, Values.Add throws because the key exists.
				if (!Values.TryGetValue(fieldName, out object existingValues) || existingValues is not List<object> valueList)
				{
					valueList = new List<object>(MultipleOptions.ValuesCapacity);
					Values.Add(fieldName, valueList);
				}

				valueList.Add(value);

				if (parameterType.HasValue)
				{
					(ValueTypes ??= new Dictionary<string, ParameterTypeId>())[fieldName] = parameterType.Value;
				}
			}
			else
			{
				Values[fieldName] = value;
			}

			return this;
		}

		public FieldValuesQueryBuilder SetFieldValues(string fieldName, IEnumerable<object> values, ParameterTypeId? parameterType = null)
		{
			// Only valid in multiple-row mode; appends every value as consecutive rows of this
			// column.
			if (MultipleOptions == null)
			{
				throw new NotSupportedException("MultipleOptions is null");
			}

			if (!Values.TryGetValue(fieldName, out object existingValues) || existingValues is not List<object> valueList)
			{
				valueList = new List<object>(MultipleOptions.ValuesCapacity);
				Values.Add(fieldName, valueList);
			}

			valueList.AddRange(values);

			if (parameterType.HasValue)
			{
				(ValueTypes ??= new Dictionary<string, ParameterTypeId>())[fieldName] = parameterType.Value;
			}

			return this;
		}
		public FieldValuesQueryBuilder SetFieldValues(string fieldName, IEnumerable<int> values, ParameterTypeId? parameterType = null)
		{
			if (MultipleOptions == null)
			{
				throw new NotSupportedException();
			}

			if (!Values.TryGetValue(fieldName, out object existingValues) || existingValues is not List<object> valueList)
			{
				valueList = new List<object>(MultipleOptions.ValuesCapacity);
				Values.Add(fieldName, valueList);
			}

			// Integers are stored as decimal strings, so GetRowValuesAsString writes them as bare
			// digits.
			foreach (int value in values)
			{
				valueList.Add(value.ToString());
			}

			if (parameterType.HasValue)
			{
				(ValueTypes ??= new Dictionary<string, ParameterTypeId>())[fieldName] = parameterType.Value;
			}

			return this;
		}
		public FieldValuesQueryBuilder SetFieldOneValues(string fieldName, object value, int count, ParameterTypeId? parameterType = null)
		{
			if (MultipleOptions == null)
			{
				throw new NotSupportedException();
			}

			if (!Values.TryGetValue(fieldName, out object existingValues) || existingValues is not List<object> valueList)
			{
				valueList = new List<object>(MultipleOptions.ValuesCapacity);
				Values.Add(fieldName, valueList);
			}

			// Adds the same value count times, e.g. count 3 gives three identical rows; a count of
			// 0 or less adds nothing but still creates the list.
			for (int i = 0; i < count; i++)
			{
				valueList.Add(value);
			}

			if (parameterType.HasValue)
			{
				(ValueTypes ??= new Dictionary<string, ParameterTypeId>())[fieldName] = parameterType.Value;
			}

			return this;
		}
		public FieldValuesQueryBuilder SetFieldValue<TEnum>(TEnum fieldName, object value, ParameterTypeId? parameterType = null) where TEnum : Enum
		{
			// Columns whose enum member has a FieldDataTypeAttribute are escaped by the declared
			// type and nullability; others pass through unchanged.
			FieldDataTypeAttribute fieldAttr = fieldName.GetFieldDataTypeAttr();
			if (fieldAttr != null)
			{
				value = Escape(value, fieldAttr.Type, fieldAttr.Nullable);
			}

			// A SelectQueryBuilder value is replaced by its SQL text in parentheses, so it acts as
			// a subquery value.
			if (value is SelectQueryBuilder)
			{
				value = '(' + value.ToString() + ')';
			}

			SetFieldValue(Field(fieldName), value, parameterType);
			return this;
		}
		public FieldValuesQueryBuilder SetFieldValues<TEnum>(TEnum fieldName, IEnumerable<object> values, ParameterTypeId? parameterType = null) where TEnum : Enum
		{
			FieldDataTypeAttribute fieldAttr = fieldName.GetFieldDataTypeAttr();
			if (fieldAttr != null)
			{
				// Select is lazy, so escaping runs when AddRange enumerates the sequence.
				values = values.Select(v => Escape(v, fieldAttr.Type, fieldAttr.Nullable));
			}

			SetFieldValues(Field(fieldName), values, parameterType);
			return this;
		}
		public FieldValuesQueryBuilder SetFieldValues<TEnum>(TEnum fieldName, IEnumerable<int> values, ParameterTypeId? parameterType = null) where TEnum : Enum
		{
			// No escaping here; the integers go straight to the overload that stores them as
			// strings.
			SetFieldValues(Field(fieldName), values, parameterType);
			return this;
		}
		public FieldValuesQueryBuilder SetFieldOneValues<TEnum>(TEnum fieldName, object value, int count, ParameterTypeId? parameterType = null) where TEnum : Enum
		{
			FieldDataTypeAttribute fieldAttr = fieldName.GetFieldDataTypeAttr();
			if (fieldAttr != null)
			{
				value = Escape(value, fieldAttr.Type, fieldAttr.Nullable);
			}

			SetFieldOneValues(Field(fieldName), value, count, parameterType);
			return this;
		}

		public virtual FieldValuesQueryBuilder SetFieldValue(ParameterInfo field, object value)
		{
			// The column type comes from ParameterInfo but is only recorded in multiple-row mode.
			string fieldName = Field(field);
			SetFieldValue(fieldName, value, field.ParameterType);
			return this;
		}

		public void UseMultipleOptions(int valuesCapacity = 4)
		{
			// Only the first call creates the options; later calls keep the original capacity.
			if (MultipleOptions == null)
			{
				MultipleOptions = new MultipleQueryOptions(Database, this) { ValuesCapacity = valuesCapacity };
			}
		}

		/// <summary>
		/// Empty here, so BuildValuesPartSql writes only separators unless an override emits rows,
		/// e.g. by forwarding to BuildTableValuesPartSql, whose signature matches.
		/// </summary>
		protected virtual void AppendValuesPartSql(StringBuilder builder, int startIndex, int partSize)
		{
		}

		/// <summary>
		/// Writes each column name tab-indented with commas between them, in the key order that row
		/// values use, so names and values line up.
		/// </summary>
		protected void BuildFieldNames(StringBuilder builder)
		{
			var valuesKeys = Values.Keys;
			int valuesCount = 0;
			foreach (var value in valuesKeys)
			{
				builder.Append('\t').Append(value);
				if (valuesCount < valuesKeys.Count - 1)
				{
					builder.AppendLine(",");
				}
				valuesCount++;
			}
			builder.AppendLine();
		}
		protected void BuildFieldNamesWithAlias(StringBuilder builder, string alias)
		{
			var valuesKeys = Values.Keys;
			int valuesCount = 0;
			foreach (var value in valuesKeys)
			{
				builder.Append('\t').Append(Field(alias, value));
				if (valuesCount < valuesKeys.Count - 1)
				{
					builder.AppendLine(",");
				}
				valuesCount++;
			}
			builder.AppendLine();
		}

		/// <summary>
		/// Produces SELECT list FROM ( [WITH alias AS (] one SELECT ... FROM DUAL per row joined by
		/// UNION ALL [) SELECT alias columns FROM alias] ) alias; without updateFields the list is
		/// * or 1.
		/// </summary>
		protected void BuildOracleMultipleWithSelectBlock(StringBuilder builder, string selectAlias, List<string> fields, List<string> updateFields = null, bool selectAll = false, bool useCte = true)
		{
			builder.Append(" SELECT ");
			if (updateFields == null)
			{
				builder.Append(selectAll ? "*" : "1");
			}
			else
			{
				int lastUpdateFieldIndex = updateFields.Count - 1;
				for (int i = 0; i <= lastUpdateFieldIndex; ++i)
				{
					builder.Append(Field(selectAlias, updateFields[i]));
					if (i < lastUpdateFieldIndex)
						builder.Append(", ");
				}
			}
			builder.AppendLine().AppendLine(" FROM (");
			if (useCte)
			{
				builder.AppendFormat(" WITH {0} AS (", selectAlias);
			}
			// содержит кол-во вставляемых строк
			int valuesCount = ((List<object>)Values.First().Value).Count;
			// Values are read by position with ElementAt(j) for j below fields.Count, and the
			// aliases come from the Values keys. fields must therefore list the columns in Values
			// order; its names are used only in the outer CTE select.
			int lastFieldIndex = fields.Count - 1;
			if (valuesCount >= 10)
			{
				builder.Append(string.Format(" /* count: {0} */", valuesCount));
			}
			builder.AppendLine();
			for (int i = 0; i < valuesCount; i++)
			{
				if (i > 0)
					builder.Append(" UNION ALL ");

				builder.Append("SELECT ");
				for (int j = 0; j <= lastFieldIndex; ++j)
				{
					KeyValuePair<string, object> value = Values.ElementAt(j);
					string fieldAlias = value.Key;
					object fieldValue = ((List<object>)value.Value)[i];

					if (fieldValue is EscapedValue fieldEscapedValue && fieldEscapedValue.SourceValue is byte[] bytes)
					{
						// Binary values bound as parameters starting with :p are wrapped in
						// TO_BLOB; other escaped binaries are written as their text.
						if (fieldEscapedValue.Value.StartsWith(":p"))
						{
							fieldValue = "TO_BLOB(" + fieldEscapedValue.Value + ")";
						}
					}

					builder.AppendFormat("{0} AS {1}", fieldValue, fieldAlias);

					if (j < lastFieldIndex)
					{
						builder.Append(", ");
					}
				}
				//Oracle требует чтобы была указана таблица:https://stackoverflow.com/questions/6492990/how-can-i-use-a-cte-in-oracle#6493055
				builder.AppendLine(" FROM DUAL");
			}
			if (useCte)
			{
				builder.AppendLine(")").AppendLine(" SELECT ");
				for (int i = 0; i <= lastFieldIndex; ++i)
				{
					builder.Append(Field(selectAlias, fields[i]));
					if (i < lastFieldIndex)
						builder.Append(", ");
				}
 				builder.AppendFormat(" FROM {0}", selectAlias);
			}
			builder.AppendFormat(") {0}", selectAlias).AppendLine();
		}
		protected void BuildTableValuesPartSql(StringBuilder builder, int startIndex, int partSize)
		{
			builder.Append("VALUES");
			if (MultipleOptions != null)
			{
				CheckTableValues();

				// содержит кол-во вставляемых строк
				int valuesCount = ((List<object>)Values.First().Value).Count;
				// Example: with 25 rows, startIndex 20 and partSize 10, endIndex is Math.Min(24,
				// 29) = 24, so rows 20 to 24; a negative partSize writes every row from
				// startIndex.
				int endIndex = partSize < 0 ? valuesCount - 1 : Math.Min(valuesCount - 1, startIndex + partSize - 1);
				// The count comment appears once, on the first packet, and only when there are at
				// least 10 rows.
				if (valuesCount >= 10 && startIndex == 0)
				{
					builder.Append(" /* count: ").Append(valuesCount).Append(" packet size: ").Append(partSize).Append(" */");
				}
				for (int i = startIndex; i <= endIndex; i++)
				{
					builder.AppendLine().AppendLine("(");
					var value = GetRowValuesAsString(i);
					builder.Append('\t').AppendLine(string.Join(", ", value));
					builder.Append(')');
					if (i < endIndex)
						builder.Append(',');
				}
			}
			else
			{
				// Single mode writes one row: each value's ToString, tab-indented, one per line.
				builder.AppendLine("(");

				var value = Values.Select(value => "\t" + value.Value.ToString()).ToList();
				builder.AppendLine(string.Join("," + Environment.NewLine, value));
				builder.Append(')');
			}
		}

		/// <summary>
		/// Written between packets; by default it ends the statement with a semicolon.
		/// </summary>
		protected virtual void BuildUnionValuesPartSql(StringBuilder builder)
		{
			builder.AppendLine(";");
		}
		protected void BuildValuesPartSql(StringBuilder builder, bool asTemporaryTable)
		{
			// Example: 25 rows with packet size 10 call AppendValuesPartSql at 0, 10 and 20, with
			// a separator after the first two packets but not the last. In single mode
			// lastValuesIndex is 0, so there is exactly one call.
			int packetSize = asTemporaryTable ? Database.Features.MaxRowsPerInsertIntoTempTables : Database.Features.MaxRowsPerInsert;
			int lastValuesIndex = MultipleOptions != null ? ((List<object>)Values.First().Value).Count - 1 : 0;
			for (int i = 0; i <= lastValuesIndex;)
			{
				AppendValuesPartSql(builder, i, packetSize);
				i += packetSize;
				if (i < lastValuesIndex + 1)
				{
					BuildUnionValuesPartSql(builder);
				}
			}
		}

		/// <summary>
		/// Throws ArgumentException when there are no columns. Throws InvalidOperationException,
		/// naming both columns and counts, when a list's length differs from the first column's.
		/// Single-mode values fail the List cast instead.
		/// </summary>
		protected void CheckTableValues()
		{
			if (Values.Count == 0)
				throw new ArgumentException("Values");

			int valuesCount = -1;
			foreach (var value in Values)
			{
				if (valuesCount == -1)
				{
					valuesCount = ((List<object>)value.Value).Count;
				}
				else
				{
					int currentValuesCount = ((List<object>)value.Value).Count;
					if (valuesCount != currentValuesCount)
						throw new InvalidOperationException(string.Format(Strings.Texts.TableRowsError, Values.Keys.First(), valuesCount, value.Key, currentValuesCount));
				}
			}
		}
	}
}
