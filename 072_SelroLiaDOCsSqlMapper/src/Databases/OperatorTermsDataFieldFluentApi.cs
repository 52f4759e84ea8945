/*
 * Adds one comparison term to a TermBlock per call and returns the block, so calls can chain. The
 * public overloads differ only in how the column text is built: from a string or enum field
 * through the database naming, optionally with an alias, or taken raw with no naming at all. Every
 * overload then goes through CreateTerm. That turns a null value into a literal NULL term.
 * Otherwise it dispatches on the DynamicData structure type and data type to a strongly typed
 * OperatorTerm, casting the value to its matching DynamicData subclass.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class OperatorTermsDataFieldFluentApi
	{
		#region methods

		/// <summary>
		/// The field text goes through termBlock.Database.Naming.GetName, and the term stores the
		/// resulting name rather than the input string.
		/// </summary>
		public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, DynamicData value)
		{
			var fieldName = termBlock.Database.Naming.GetName(field);

			termBlock.AddTerm(CreateTerm(termBlock, fieldName, oper, value));

			return termBlock;
		}

		/// <summary>
		/// Same as the string overload, but the name comes from the enum member through the
		/// naming's GetName.
		/// </summary>
		public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, DynamicData value)
			where TEnum : Enum
		{
			var fieldName = termBlock.Database.Naming.GetName(field);

			termBlock.AddTerm(CreateTerm(termBlock, fieldName, oper, value));

			return termBlock;
		}

		/// <summary>
		/// GetNameWithAlias builds the column text from both alias and field through the naming,
		/// and the term uses that result.
		/// </summary>
		public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, DynamicData value)
		{
			var fieldName = termBlock.Database.Naming.GetNameWithAlias(alias, field);

			termBlock.AddTerm(CreateTerm(termBlock, fieldName, oper, value));

			return termBlock;
		}

		public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, DynamicData value)
			where TEnum : Enum
		{
			var fieldName = termBlock.Database.Naming.GetNameWithAlias(alias, field);

			termBlock.AddTerm(CreateTerm(termBlock, fieldName, oper, value));

			return termBlock;
		}

		/// <summary>
		/// Skips naming entirely: rawField is used verbatim as the column text, so the caller must
		/// supply it in its final form.
		/// </summary>
		public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, DynamicData value)
		{
			termBlock.AddTerm(CreateTerm(termBlock, rawField, oper, value));

			return termBlock;
		}

		#region Create methods

		/// <summary>
		/// A null value produces a RawOperatorTerm with the literal text NULL; for example, Oper.Is
		/// then compares the field to NULL. Simple and Nullable values go to their typed builders,
		/// and any other structure type throws NotSupportedException naming it.
		/// </summary>
		private static OperatorTerm CreateTerm(TermBlock termBlock, string fieldName, Oper oper, DynamicData value)
		{
			if (value is null)
				return new RawOperatorTerm(termBlock, fieldName, oper, "NULL");

			switch (value.StructureType)
			{
				case DynamicDataStructureType.Simple:
					return CreateTermCore(termBlock, fieldName, oper, value);
				case DynamicDataStructureType.Nullable:
					return CreateNullableTermCore(termBlock, fieldName, oper, value);
				default:
					throw new NotSupportedException(value.StructureType.EnumToString());
			}
		}

		/// <summary>
		/// Picks the term class from value.Type and casts value to the matching DynamicData
		/// subclass to read its Value. A Type not listed throws NotSupportedException, and a
		/// runtime subclass that disagrees with Type makes the cast fail.
		/// </summary>
		private static OperatorTerm CreateTermCore(TermBlock termBlock, string fieldName, Oper oper, DynamicData value)
		{
			switch (value.Type)
			{
				case DynamicDataType.Boolean:
					return new OperatorTermBool(termBlock, fieldName, oper, ((BooleanDynamicData)value).Value);
				case DynamicDataType.Byte:
					return new OperatorTermByte(termBlock, fieldName, oper, ((ByteDynamicData)value).Value);
				case DynamicDataType.Int16:
					return new OperatorTermShort(termBlock, fieldName, oper, ((Int16DynamicData)value).Value);
				case DynamicDataType.Int32:
					return new OperatorTermInt(termBlock, fieldName, oper, ((Int32DynamicData)value).Value);
				case DynamicDataType.Int64:
					return new OperatorTermLong(termBlock, fieldName, oper, ((Int64DynamicData)value).Value);
				case DynamicDataType.Single:
					return new OperatorTermFloat(termBlock, fieldName, oper, ((SingleDynamicData)value).Value);
				case DynamicDataType.Double:
					return new OperatorTermDouble(termBlock, fieldName, oper, ((DoubleDynamicData)value).Value);
				case DynamicDataType.Decimal:
					return new OperatorTermDecimal(termBlock, fieldName, oper, ((DecimalDynamicData)value).Value);
				case DynamicDataType.String:
					return new OperatorTermString(termBlock, fieldName, oper, ((StringDynamicData)value).Value);
				case DynamicDataType.DateTime:
					return new OperatorTermDateTime(termBlock, fieldName, oper, ((DateTimeDynamicData)value).Value);
				case DynamicDataType.Guid:
					return new OperatorTermGuid(termBlock, fieldName, oper, ((GuidDynamicData)value).Value);
				default:
					throw new NotSupportedException(value.Type.EnumToString());
			}
		}

		/// <summary>
		/// Mirrors CreateTermCore for Nullable values, reading the nullable Value. String has no
		/// case here, so a nullable string value reaches the default and throws
		/// NotSupportedException.
		/// </summary>
		private static OperatorTerm CreateNullableTermCore(TermBlock termBlock, string fieldName, Oper oper, DynamicData value)
		{
			switch (value.Type)
			{
				case DynamicDataType.Boolean:
					return new OperatorTermNullableBool(termBlock, fieldName, oper, ((NullableBooleanDynamicData)value).Value);
				case DynamicDataType.Byte:
					return new OperatorTermNullableByte(termBlock, fieldName, oper, ((NullableByteDynamicData)value).Value);
				case DynamicDataType.Int16:
					return new OperatorTermNullableShort(termBlock, fieldName, oper, ((NullableInt16DynamicData)value).Value);
				case DynamicDataType.Int32:
					return new OperatorTermNullableInt(termBlock, fieldName, oper, ((NullableInt32DynamicData)value).Value);
				case DynamicDataType.Int64:
					return new OperatorTermNullableLong(termBlock, fieldName, oper, ((NullableInt64DynamicData)value).Value);
				case DynamicDataType.Single:
					return new OperatorTermNullableFloat(termBlock, fieldName, oper, ((NullableSingleDynamicData)value).Value);
				case DynamicDataType.Double:
					return new OperatorTermNullableDouble(termBlock, fieldName, oper, ((NullableDoubleDynamicData)value).Value);
				case DynamicDataType.Decimal:
					return new OperatorTermNullableDecimal(termBlock, fieldName, oper, ((NullableDecimalDynamicData)value).Value);
				case DynamicDataType.DateTime:
					return new OperatorTermNullableDateTime(termBlock, fieldName, oper, ((NullableDateTimeDynamicData)value).Value);
				case DynamicDataType.Guid:
					return new OperatorTermNullableGuid(termBlock, fieldName, oper, ((NullableGuidDynamicData)value).Value);
				default:
					throw new NotSupportedException(value.Type.EnumToString());
			}
		}

		#endregion

		#endregion
	}
}
