using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.References.WorkTime
{
	/// <summary>
	/// Определяет интерфейс объекта с рабочим временем, который имеет дату начала в которую могут проводится работы и определен набор рабочих интервалов дня.
	/// </summary>
	public interface IWorkTimeObject
	{
		/// <summary>
		/// Дата начала.
		/// </summary>
		DateTime StartDate { get; }

		/// <summary>
		/// Содержит ли объект заданную дату.
		/// </summary>
		/// <param name="date">Дата, срок действия которой необходимо проверить.</param>
		/// <returns>True, если указанная дата находится в срок действия объекта; в другом случае - false.</returns>
		bool ContainsDate(DateTime date);

		/// <summary>
		/// Интервалы рабочего дня.
		/// </summary>
		IEnumerable<IWorkingInterval> WorkTimeIntervals { get; }

		/// <summary>
		/// Числовое значение для расчета приоритетности объекта.
		/// </summary>
		int PriorityValue { get; }
	}
}
