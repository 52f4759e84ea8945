/*
 * Builds comparison terms from the data held in a typed dynamic column and appends them to a
 * TermBlock. A term is either an equality between a field and one cell of the column, or an IN
 * term over several of the column's values that can be negated. Each public extension first
 * resolves the field name through the block's Database.Naming, adding a table alias when there is
 * one. It then hands the name to an internal factory, which branches on the column's IsNullable
 * flag and then on its Type, casts the column to the matching concrete class, and reads the value
 * or values from it. The extension adds the resulting term to the block and returns the same
 * block, so calls can be chained.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Holds no state of its own: the only thing a call changes is the TermBlock it is given, which
	/// gains exactly one term per call.
	/// </summary>
	public static class OperatorTermsDynamicColumnFieldFluentApi
	{
		#region Значение столбца

		/// <summary>
		/// Adds a term testing that the field equals the cell at rowIndex. If fieldName is null,
		/// the column's own Name is used instead, so a column named after its database field needs
		/// no separate name.
		/// </summary>
		public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string fieldName, DynamicDataColumn dataColumn, int rowIndex)
		{
			// GetName runs before any alias is applied, so it receives the bare field name; the
			// converted result is then what gets joined to the alias.
			fieldName = termBlock.Database.Naming.GetName(fieldName ?? dataColumn.Name);
			// Only an owner that is a TableDMLQuery with a non-null Alias gets a prefix. Any other
			// owner, or one with no alias, keeps the plain converted name.
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				fieldName = Naming.GetRawNameWithAlias(q.Alias, fieldName);
			// The owner query is passed into the term as well as into the block, so the term is
			// built against the same query the block belongs to.
			termBlock.AddTerm(CreateValueField(termBlock.Owner, fieldName, dataColumn, rowIndex));
			// Returning the block that was passed in is what lets several With… calls be chained
			// on one block.
			return termBlock;
		}

		/// <summary>
		/// Same as the string overload, but the field name comes from an enum value converted by
		/// Naming.GetName. There is no fallback to the column's name, because an enum value cannot
		/// be null.
		/// </summary>
		public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, DynamicDataColumn dataColumn, int rowIndex)
			where TEnum : Enum
		{
			var name = termBlock.Database.Naming.GetName(fieldName);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				name = Naming.GetRawNameWithAlias(q.Alias, name);
			termBlock.AddTerm(CreateValueField(termBlock.Owner, name, dataColumn, rowIndex));
			return termBlock;
		}

		/// <summary>
		/// With an explicit table alias the owner query's alias is not consulted;
		/// Naming.GetNameWithAlias builds the whole qualified name from the two arguments.
		/// </summary>
		public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string tableAlias, string fieldName, DynamicDataColumn dataColumn, int rowIndex)
		{
			termBlock.AddTerm(CreateValueField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowIndex));
			return termBlock;
		}

		/// <summary>
		/// Enum form of the explicit-alias overload: both the alias and the field name come from
		/// enum values and go through GetNameWithAlias together.
		/// </summary>
		public static TermBlock WithValueFieldTerm<TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableAlias, TEnum2 fieldName, DynamicDataColumn dataColumn, int rowIndex)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			termBlock.AddTerm(CreateValueField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowIndex));
			return termBlock;
		}

		#endregion

		#region Значения столбца

		/// <summary>
		/// Adds an IN term whose value list comes from GetValues(rowCount) on the column. The name
		/// is resolved the same way as for the single-value term: a null fieldName falls back to
		/// the column's Name, and the owner's alias is applied if it is set.
		/// </summary>
		public static TermBlock WithValuesFieldTerm(this TermBlock termBlock, string? fieldName, DynamicDataColumn dataColumn, int rowCount)
		{
			fieldName = termBlock.Database.Naming.GetName(fieldName ?? dataColumn.Name);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				fieldName = Naming.GetRawNameWithAlias(q.Alias, fieldName);
			// For example, a nullable Int32 column named Id with rowCount 3 under a query with
			// alias t gives GetName("Id") joined to t. The value list comes from
			// GetValues(3).ToNotNull() on the NullableInt32 column, wrapped in an InTermInt.
			termBlock.AddTerm(CreateValuesField(termBlock.Owner, fieldName, dataColumn, rowCount));
			return termBlock;
		}

		/// <summary>
		/// Enum-named counterpart of the overload above, with the same alias rule and no name
		/// fallback.
		/// </summary>
		public static TermBlock WithValuesFieldTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, DynamicDataColumn dataColumn, int rowCount)
			where TEnum : Enum
		{
			var name = termBlock.Database.Naming.GetName(fieldName);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				name = Naming.GetRawNameWithAlias(q.Alias, name);
			termBlock.AddTerm(CreateValuesField(termBlock.Owner, name, dataColumn, rowCount));
			return termBlock;
		}

		/// <summary>
		/// The owner's alias is ignored here as well; the caller-supplied alias is combined with
		/// the field name by GetNameWithAlias.
		/// </summary>
		public static TermBlock WithValuesFieldTerm(this TermBlock termBlock, string tableAlias, string fieldName, DynamicDataColumn dataColumn, int rowCount)
		{
			termBlock.AddTerm(CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount));
			return termBlock;
		}

		/// <summary>
		/// Enum alias and enum field name, qualified together; the values are read with
		/// GetValues(rowCount).
		/// </summary>
		public static TermBlock WithValuesFieldTerm<TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableAlias, TEnum2 fieldName, DynamicDataColumn dataColumn, int rowCount)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			termBlock.AddTerm(CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount));
			return termBlock;
		}

		/// <summary>
		/// Same as the rowCount overload without a flag, except that the created term's Not
		/// property is set to the given flag. Passing false gives the same result as the overload
		/// without the flag.
		/// </summary>
		public static TermBlock WithValuesFieldTerm(this TermBlock termBlock, string? fieldName, DynamicDataColumn dataColumn, int rowCount, bool not)
		{
			fieldName = termBlock.Database.Naming.GetName(fieldName ?? dataColumn.Name);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				fieldName = Naming.GetRawNameWithAlias(q.Alias, fieldName);
			// The term is built first and stays a local variable until Not is set, so the block
			// never holds a term whose flag has not yet been decided.
			var inTerm = CreateValuesField(termBlock.Owner, fieldName, dataColumn, rowCount);
			// Not is assigned even when it is false, which leaves the term with the caller's
			// choice in every case.
			inTerm.Not = not;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Enum field name with a caller-chosen Not flag; the name is resolved as in the other enum
		/// overloads.
		/// </summary>
		public static TermBlock WithValuesFieldTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, DynamicDataColumn dataColumn, int rowCount, bool not)
			where TEnum : Enum
		{
			var name = termBlock.Database.Naming.GetName(fieldName);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				name = Naming.GetRawNameWithAlias(q.Alias, name);
			var inTerm = CreateValuesField(termBlock.Owner, name, dataColumn, rowCount);
			inTerm.Not = not;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Explicit string alias with a caller-chosen Not flag; the owner's alias is not used.
		/// </summary>
		public static TermBlock WithValuesFieldTerm(this TermBlock termBlock, string tableAlias, string fieldName, DynamicDataColumn dataColumn, int rowCount, bool not)
		{
			var inTerm = CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount);
			inTerm.Not = not;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Explicit enum alias and field name with a caller-chosen Not flag.
		/// </summary>
		public static TermBlock WithValuesFieldTerm<TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableAlias, TEnum2 fieldName, DynamicDataColumn dataColumn, int rowCount, bool not)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var inTerm = CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount);
			inTerm.Not = not;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Shorthand that always sets Not to true. Unlike WithValuesFieldTerm, there is no fallback
		/// to the column's name here: fieldName goes straight to GetName.
		/// </summary>
		public static TermBlock WithNotValuesFieldTerm(this TermBlock termBlock, string fieldName, DynamicDataColumn dataColumn, int rowCount)
		{
			// The converted name is joined to the owner's alias below only when the owner is an
			// aliased TableDMLQuery.
			fieldName = termBlock.Database.Naming.GetName(fieldName);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				fieldName = Naming.GetRawNameWithAlias(q.Alias, fieldName);
			var inTerm = CreateValuesField(termBlock.Owner, fieldName, dataColumn, rowCount);
			inTerm.Not = true;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Enum field name, always negated; the name is resolved as in the other enum overloads.
		/// </summary>
		public static TermBlock WithNotValuesFieldTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, DynamicDataColumn dataColumn, int rowCount)
			where TEnum : Enum
		{
			var name = termBlock.Database.Naming.GetName(fieldName);
			if (termBlock.Owner is TableDMLQuery { Alias: not null } q)
				name = Naming.GetRawNameWithAlias(q.Alias, name);
			var inTerm = CreateValuesField(termBlock.Owner, name, dataColumn, rowCount);
			inTerm.Not = true;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// Explicit string alias, always negated; the owner's alias is not consulted.
		/// </summary>
		public static TermBlock WithNotValuesFieldTerm(this TermBlock termBlock, string tableAlias, string fieldName, DynamicDataColumn dataColumn, int rowCount)
		{
			var inTerm = CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount);
			inTerm.Not = true;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		/// <summary>
		/// The term comes from the enum alias and field name passed in, and the extension returns
		/// the same block as every other overload.
		/// </summary>
		public static TermBlock WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableAlias, TEnum2 fieldName, DynamicDataColumn dataColumn, int rowCount)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var inTerm = CreateValuesField(termBlock.Owner, termBlock.Database.Naming.GetNameWithAlias(tableAlias, fieldName), dataColumn, rowCount);
			inTerm.Not = true;
			termBlock.AddTerm(inTerm);
			return termBlock;
		}

		#endregion

		#region Вспомогательный функционал

		/// <summary>
		/// Chooses between the nullable and non-nullable factory using the column's IsNullable
		/// flag; both factories compare with Oper.Equal.
		/// </summary>
		internal static OperatorTerm CreateValueField(Query owner, string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			// Each branch casts the column to a different family of concrete classes. The
			// IsNullable flag must therefore agree with the column's real class, or the cast
			// inside the chosen factory throws InvalidCastException.
			if (!dataColumn.IsNullable)
				return CreateValueFieldCore(owner, name, dataColumn, rowIndex);

			return CreateValueNullableFieldCore(owner, name, dataColumn, rowIndex);
		}

		/// <summary>
		/// Reads one cell with GetValue(ref rowIndex). rowIndex is this method's own by-value
		/// parameter, so anything GetValue does to it through ref stays local and never reaches the
		/// caller.
		/// </summary>
		private static OperatorTerm CreateValueFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			// The Type value picks both the concrete column class to cast to and the term class to
			// build. For example, Int64 casts to Int64DynamicDataColumn and builds an
			// OperatorTermLong. A Type not listed throws NotSupportedException carrying the column
			// object's runtime type name, not the Type value.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new OperatorTermBool(owner, name, Oper.Equal, ((BooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Byte => new OperatorTermByte(owner, name, Oper.Equal, ((ByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int16 => new OperatorTermShort(owner, name, Oper.Equal, ((Int16DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int32 => new OperatorTermInt(owner, name, Oper.Equal, ((Int32DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int64 => new OperatorTermLong(owner, name, Oper.Equal, ((Int64DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Single => new OperatorTermFloat(owner, name, Oper.Equal, ((SingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Double => new OperatorTermDouble(owner, name, Oper.Equal, ((DoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Decimal => new OperatorTermDecimal(owner, name, Oper.Equal, ((DecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.String => new OperatorTermString(owner, name, Oper.Equal, ((StringDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.DateTime => new OperatorTermDateTime(owner, name, Oper.Equal, ((DateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Guid => new OperatorTermGuid(owner, name, Oper.Equal, ((GuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		/// <summary>
		/// Nullable counterpart: each supported type builds an OperatorTermNullable… term from the
		/// value read out of the Nullable… column class.
		/// </summary>
		private static OperatorTerm CreateValueNullableFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int rowIndex)
		{
			// String is the one branch that builds the same OperatorTermString as the non-nullable
			// path; the value read from NullableStringDynamicDataColumn is passed to it as it
			// comes.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new OperatorTermNullableBool(owner, name, Oper.Equal, ((NullableBooleanDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Byte => new OperatorTermNullableByte(owner, name, Oper.Equal, ((NullableByteDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int16 => new OperatorTermNullableShort(owner, name, Oper.Equal, ((NullableInt16DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int32 => new OperatorTermNullableInt(owner, name, Oper.Equal, ((NullableInt32DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Int64 => new OperatorTermNullableLong(owner, name, Oper.Equal, ((NullableInt64DynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Single => new OperatorTermNullableFloat(owner, name, Oper.Equal, ((NullableSingleDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Double => new OperatorTermNullableDouble(owner, name, Oper.Equal, ((NullableDoubleDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Decimal => new OperatorTermNullableDecimal(owner, name, Oper.Equal, ((NullableDecimalDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.String => new OperatorTermString(owner, name, Oper.Equal, ((NullableStringDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.DateTime => new OperatorTermNullableDateTime(owner, name, Oper.Equal, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				DynamicDataType.Guid => new OperatorTermNullableGuid(owner, name, Oper.Equal, ((NullableGuidDynamicDataColumn)dataColumn).GetValue(ref rowIndex)),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		/// <summary>
		/// IN-term factory over a count of rows. It dispatches on IsNullable in the same way as the
		/// single-value factory; the public WithValuesFieldTerm and WithNotValuesFieldTerm
		/// overloads all end here.
		/// </summary>
		internal static InTerm CreateValuesField(Query owner, string name, DynamicDataColumn dataColumn, int rowCount)
		{
			if (!dataColumn.IsNullable)
				return CreateValuesFieldCore(owner, name, dataColumn, rowCount);

			return CreateValuesNullableFieldCore(owner, name, dataColumn, rowCount);
		}

		/// <summary>
		/// Builds a typed InTerm from GetValues(rowCount) on the concrete non-nullable column
		/// class. The InTerm class is chosen by Type, for example Decimal builds an InTermDecimal.
		/// </summary>
		private static InTerm CreateValuesFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int rowCount)
		{
			// A Type outside the eleven listed cases throws NotSupportedException naming the
			// column's runtime class.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new InTermBool(owner, name, ((BooleanDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Byte => new InTermByte(owner, name, ((ByteDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Int16 => new InTermShort(owner, name, ((Int16DynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Int32 => new InTermInt(owner, name, ((Int32DynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Int64 => new InTermLong(owner, name, ((Int64DynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Single => new InTermFloat(owner, name, ((SingleDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Double => new InTermDouble(owner, name, ((DoubleDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Decimal => new InTermDecimal(owner, name, ((DecimalDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.String => new InTermString(owner, name, ((StringDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.DateTime => new InTermDateTime(owner, name, ((DateTimeDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.Guid => new InTermGuid(owner, name, ((GuidDynamicDataColumn)dataColumn).GetValues(rowCount)),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		/// <summary>
		/// The nullable path reuses the same non-nullable InTerm classes as the path above. Every
		/// value list except the string one goes through ToNotNull before it is passed to the term.
		/// </summary>
		private static InTerm CreateValuesNullableFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int rowCount)
		{
			// For String the list from NullableStringDynamicDataColumn.GetValues is passed to
			// InTermString without ToNotNull, unlike every other branch here.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new InTermBool(owner, name, ((NullableBooleanDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Byte => new InTermByte(owner, name, ((NullableByteDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Int16 => new InTermShort(owner, name, ((NullableInt16DynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Int32 => new InTermInt(owner, name, ((NullableInt32DynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Int64 => new InTermLong(owner, name, ((NullableInt64DynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Single => new InTermFloat(owner, name, ((NullableSingleDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Double => new InTermDouble(owner, name, ((NullableDoubleDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Decimal => new InTermDecimal(owner, name, ((NullableDecimalDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.String => new InTermString(owner, name, ((NullableStringDynamicDataColumn)dataColumn).GetValues(rowCount)),
				DynamicDataType.DateTime => new InTermDateTime(owner, name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				DynamicDataType.Guid => new InTermGuid(owner, name, ((NullableGuidDynamicDataColumn)dataColumn).GetValues(rowCount).ToNotNull()),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		/// <summary>
		/// Variant that reads a window of the column given by offset and count instead of a row
		/// count. It is internal and none of the extensions in this class call it.
		/// </summary>
		internal static InTerm CreateValuesField(Query owner, string name, DynamicDataColumn dataColumn, int offset, int count)
		{
			// Uses the same IsNullable dispatch as the rowCount variant, so the flag and the
			// column's concrete class must agree here too.
			if (!dataColumn.IsNullable)
				return CreateValuesFieldCore(owner, name, dataColumn, offset, count);

			return CreateValuesNullableFieldCore(owner, name, dataColumn, offset, count);
		}

		/// <summary>
		/// For example, an Int16 column with offset 10 and count 5 calls GetValues(10, 5) on
		/// Int16DynamicDataColumn and wraps the result in an InTermShort.
		/// </summary>
		private static InTerm CreateValuesFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int offset, int count)
		{
			// The mapping from Type to column class and term class matches the rowCount variant;
			// only the GetValues arguments differ.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new InTermBool(owner, name, ((BooleanDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Byte => new InTermByte(owner, name, ((ByteDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Int16 => new InTermShort(owner, name, ((Int16DynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Int32 => new InTermInt(owner, name, ((Int32DynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Int64 => new InTermLong(owner, name, ((Int64DynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Single => new InTermFloat(owner, name, ((SingleDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Double => new InTermDouble(owner, name, ((DoubleDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Decimal => new InTermDecimal(owner, name, ((DecimalDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.String => new InTermString(owner, name, ((StringDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.DateTime => new InTermDateTime(owner, name, ((DateTimeDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.Guid => new InTermGuid(owner, name, ((GuidDynamicDataColumn)dataColumn).GetValues(offset, count)),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		/// <summary>
		/// Nullable counterpart of the offset/count variant: every value list goes through
		/// ToNotNull before being wrapped, except the string one.
		/// </summary>
		private static InTerm CreateValuesNullableFieldCore(Query owner, string name, DynamicDataColumn dataColumn, int offset, int count)
		{
			// An unsupported Type throws NotSupportedException naming the column's runtime class,
			// as in the other three factories.
			return dataColumn.Type switch
			{
				DynamicDataType.Boolean => new InTermBool(owner, name, ((NullableBooleanDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Byte => new InTermByte(owner, name, ((NullableByteDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Int16 => new InTermShort(owner, name, ((NullableInt16DynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Int32 => new InTermInt(owner, name, ((NullableInt32DynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Int64 => new InTermLong(owner, name, ((NullableInt64DynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Single => new InTermFloat(owner, name, ((NullableSingleDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Double => new InTermDouble(owner, name, ((NullableDoubleDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Decimal => new InTermDecimal(owner, name, ((NullableDecimalDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.String => new InTermString(owner, name, ((NullableStringDynamicDataColumn)dataColumn).GetValues(offset, count)),
				DynamicDataType.DateTime => new InTermDateTime(owner, name, ((NullableDateTimeDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				DynamicDataType.Guid => new InTermGuid(owner, name, ((NullableGuidDynamicDataColumn)dataColumn).GetValues(offset, count).ToNotNull()),
				_ => throw new NotSupportedException(dataColumn.GetType().FullName)
			};
		}

		#endregion
	}
}
