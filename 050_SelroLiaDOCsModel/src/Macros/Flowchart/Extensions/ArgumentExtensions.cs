using System.Activities;
using System.Activities.Expressions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
	/// <summary>
	/// Класс расширений для <see cref="InArgument"/> и <see cref="InArgument{T}"/>.
	/// </summary>
	public static class ArgumentExtensions
	{
		#region Methods

		/// <summary>
		/// Преобразует <see cref="InArgument{T}"/> в значение.
		/// </summary>
		/// <typeparam name="T">Тип значения аргумента.</typeparam>
		/// <param name="argument">Значение аргумента.</param>
		/// <returns>Значение аргумента.</returns>
		public static T ToValue<T>(this InArgument<T> argument)
		{
			// Only a literal has a value readable at design time. Variable references and
			// expressions give the default for T, for example 0 for int or null for string. A null
			// argument also gives the default.
			var literal = argument?.Expression as Literal<T>;

			if (literal != null)
			{
				return literal.Value;
			}
			return default(T);
		}
		#endregion
	}
}
