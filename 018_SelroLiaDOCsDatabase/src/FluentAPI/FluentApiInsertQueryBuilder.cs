/*
 * Extension that lets insert builders chain field assignments: it checks the builder, forwards
 * field, value and optional parameter type to SetFieldValue, and returns the same builder.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.FluentAPI
{
	public static class FluentApiInsertQueryBuilder
	{
		public static T WithSetFieldValue<T, TEnum>(this T insertQuery, TEnum fieldName, object value, ParameterTypeId? parameterType = default)
			where T : InsertQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfInsertQueryIsNull(insertQuery);

			insertQuery.SetFieldValue(fieldName, value, parameterType);

			return insertQuery;
		}
	}
}
