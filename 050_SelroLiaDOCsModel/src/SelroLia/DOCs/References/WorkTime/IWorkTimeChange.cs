using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.References.WorkTime
{
	/// <summary>
	/// Определяет интерфейс объекта, описывающего рабочий день.
	/// </summary>
	public interface IWorkTimeChange
	{
		/// <summary>
		/// Tells whether Date is a working day; WorkTimeIntervals lists that day's working periods.
		/// </summary>
		bool IsWorkDay { get; }

		/// <summary>
		/// Дата.
		/// </summary>
		DateTime Date { get; }

		/// <summary>
		/// Набор рабочих интервалов дня.
		/// </summary>
		IEnumerable<IWorkingInterval> WorkTimeIntervals { get; }
	}
}
