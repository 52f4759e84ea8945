using System;

namespace SelroLia.DOCs.Model.Optimization.Common
{
	/// <summary>
	/// Keeps running totals of work hours against calendar hours so the next search window can be
	/// guessed.
	/// </summary>
	public class TimeFillStatisticStorage
	{
		private double _totalFilledHours;
		private double _totalCalendarFilledHours;

		public void UpdateFillStatistic( DateTime startTime, DateTime endTime, TimeSpan timeUsage )
		{
			_totalFilledHours += timeUsage.TotalHours;
			_totalCalendarFilledHours += ( endTime - startTime ).TotalHours;

			const int excessiveDepositThreshold = 10_000;

			// Once the calendar total passes 10,000 h, both totals are scaled down by the same
			// factor, keeping their ratio while older fills count for less.
			if( _totalCalendarFilledHours > excessiveDepositThreshold )
			{
				_totalFilledHours /= excessiveDepositThreshold;
				_totalCalendarFilledHours /= excessiveDepositThreshold;
			}
		}

		/// <summary>
		/// Получает оценку заполнения времени в часах на основе статистики ранее зафиксированных заполнений
		/// </summary>
		/// <param name="notFilledTimeUsage">Не заполненное в настоящий момент время</param>
		/// <param name="timeUsage">Целевое время со всеми потребованиями</param>
		/// <param name="startTime">Время начала поиска</param>
		/// <param name="endTime">Время окончания поиска (текущее)</param>
		public double GetFillEstimationInHours( TimeSpan notFilledTimeUsage, TimeSpan timeUsage, DateTime startTime, DateTime endTime )
		{
			var noUsageTimeHours = ( timeUsage - notFilledTimeUsage ).TotalHours;

			// Until at least a tenth of the work is filled, the global ratio is used; afterwards
			// the ratio observed in this search.
			var fillRatio = Math.Abs( noUsageTimeHours ) < timeUsage.TotalHours / 10 && _totalFilledHours > double.Epsilon
				? _totalFilledHours / _totalCalendarFilledHours
				: noUsageTimeHours / ( endTime - startTime ).TotalHours;

			// A zero, infinite or NaN ratio, e.g. a zero-length window, falls back to 1.
			if( Math.Abs( fillRatio ) < double.Epsilon || double.IsInfinity( fillRatio ) || double.IsNaN( fillRatio ) )
			{
				fillRatio = 1;
			}

			const double oneMonthHours = 30 * 24;
			// The 24 h margin keeps the step positive when little work remains; example: 8 h left
			// at ratio 0.5 gives 64 h, capped at 4320 h.
			return Math.Min( ( notFilledTimeUsage.TotalHours + 24 ) / fillRatio, oneMonthHours * 6 );
		}
	}
}
