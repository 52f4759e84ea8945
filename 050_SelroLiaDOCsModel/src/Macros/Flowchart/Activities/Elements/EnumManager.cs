/*
 * Adds a design-time validation error when a string argument is a literal that does not parse as
 * enum type T.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;

using System;
using System.Activities;
using System.Activities.Expressions;

using Extensions;

public static class EnumManager
{
	/// <summary>
	/// Проверяет, что заданное значение аргумента является допустимым значением перечисления.
	/// </summary>
	public static void CacheMetadata<T>(ref CodeActivityMetadata metadata, InArgument<string> argument, string errorText)
		where T : struct
	{
		// Non-literal expressions are skipped, because their value exists only at run time.
		if (argument?.Expression is Literal<string> literal && !Enum.TryParse(literal.Value, out T _))
		{
			metadata.AddValidationArgumentError(errorText);
		}
	}
}
