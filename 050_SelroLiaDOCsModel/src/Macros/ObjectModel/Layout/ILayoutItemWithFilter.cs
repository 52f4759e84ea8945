using System;

using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	/// <summary>
	/// Layout item with a filter; each method throws when the item is stopped.
	/// </summary>
	public interface ILayoutItemWithFilter : ILayoutItem
	{
		/// <summary>
		/// Установка фильтра.
		/// </summary>
		/// <param name="filter"> Фильтр, который будет установлен </param>
		/// <exception cref="Exception"> Исключение, выбрасываемое, если элемент остановлен </exception>
		void SetFilter(Filter filter);

		/// <summary>
		/// Установка фильтра.
		/// </summary>
		/// <param name="filter"> Фильтр, который будет установлен </param>
		/// <exception cref="Exception"> Исключение, выбрасываемое, если элемент остановлен </exception>
		void SetFilter(ReferenceFilterObject filter);

		/// <summary>
		/// Устанавливает включенное состояние фильтра для элемента.
		/// </summary>
		/// <param name="value"> Устанавливаемое значение </param>
		/// <exception cref="Exception"> Исключение, выбрасываемое, если элемент остановлен </exception>
		void SetFilterIsActive(bool value);
	}
}
