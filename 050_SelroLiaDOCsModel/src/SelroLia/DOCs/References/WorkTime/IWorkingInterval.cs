using System;

namespace SelroLia.DOCs.References.WorkTime
{
	/// <summary>
	/// Определяет интерфейс рабочего интервала. Рабочий интервал является частью рабочего дня и представляет собой период проведения работ.
	/// </summary>
	public interface IWorkingInterval
	{
		/// <summary>
		/// Продолжительность работ в течение интервала. Работы могут быть на определённый процент производительности.
		/// </summary>
		TimeSpan Duration { get; }

		/// <summary>
		/// Дата-время начала работ.
		/// </summary>
		DateTime StartTime { get; }

		/// <summary>
		/// Дата-время конца работ.
		/// </summary>
		DateTime EndTime { get; }

		/// <summary>
		/// Начало рабочего интервала относительно начала рабочего дня.
		/// </summary>
		TimeSpan StartSpan { get; }

		/// <summary>
		/// Конец рабочего интервала относительно начала рабочего дня.
		/// </summary>
		TimeSpan EndSpan { get; }
	}
}
