/*
 * Extension that lets update builders chain field assignments: it checks the builder, forwards
 * field, value and optional parameter type to SetFieldValue, and returns the same builder.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.FluentAPI
{
	public static class FluentApiUpdateQueryBuilder
	{
		public static T WithSetFieldValue<T, TEnum>(this T updateQuery, TEnum fieldName, object value, ParameterTypeId? parameterType = default)
			where T : UpdateQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			updateQuery.SetFieldValue(fieldName, value, parameterType);

			return updateQuery;
		}
	}
}
