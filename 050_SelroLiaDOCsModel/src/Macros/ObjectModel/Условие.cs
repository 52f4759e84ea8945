using System;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Условие поиска
	/// </summary>
	[Serializable]
	public class Условие : SearchTerm
	{
		/// <summary>
		/// Создание экземпляра объекта условия поиска
		/// </summary>
		/// <param name="параметр">Параметр</param>
		/// <param name="оператор">Оператор</param>
		/// <param name="значение">Значение</param>
		public Условие(string параметр, string оператор, object значение)
		{
			// These are the same checks as in SearchTerm, repeated here because this class calls
			// the protected parameterless base constructor instead.
			if (параметр == null)
				throw new ArgumentNullException(nameof(параметр));
			if (оператор == null)
				throw new ArgumentNullException(nameof(оператор));
			Initialize(параметр, оператор, значение);
		}
	}
}
