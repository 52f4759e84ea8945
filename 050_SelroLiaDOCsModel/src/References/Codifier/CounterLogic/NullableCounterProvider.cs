/*
 * Works out the next value of a counter whose restart rule is held in a CounterInfo. The result is
 * either StartWith or the current value plus Step. The decision is also written to
 * CounterInfo.NeedRestart for the caller. The day-and-month rule uses a private helper to test
 * whether the last restart falls in the current yearly period.
 */
using System;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	using Resources = SelroLia.DOCs.Resources;
	public class NullableCounterProvider
	{
		public static int GetValueOfNullableCounter(CounterInfo counterInfo)
		{
			// A current date in an earlier year than the last record means the dates are
			// inconsistent, so no value is produced.
			if (counterInfo.CurrentDate.Year < counterInfo.LastRecordCreationDate.Year)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.WrongYearOfRegisteredDate);
			}

			bool needRestart = false;

			switch (counterInfo.RestartCondition)
			{
				case CounterRestartConditions.EveryMonth:
					// Both month and year are compared, so the same month of different years
					// triggers a restart here.
					needRestart = counterInfo.CurrentDate.Month.CompareTo(counterInfo.LastRecordCreationDate.Month) != 0
						|| counterInfo.CurrentDate.Year.CompareTo(counterInfo.LastRecordCreationDate.Year) != 0;
					break;
				case CounterRestartConditions.EveryYear:
					needRestart = counterInfo.CurrentDate.Year.CompareTo(counterInfo.LastRecordCreationDate.Year) != 0;
					break;
				case CounterRestartConditions.DayMonthEveryYear:
					if (counterInfo.Day == 0
						|| counterInfo.Month == 0)
					{
						throw new InvalidOperationException(Resources.Strings.Messages.WrongDayNumber);
					}

					// Day and Month give the yearly restart point, and RestartDate is the last
					// restart. Example: the restart point is 1 April, the last restart was in year
					// Y-1 and today is 1 April of year Y. The difference is 1 and the day is
					// reached, so the counter restarts. A gap of two or more years always
					// restarts.
					var yearDifference = counterInfo.CurrentDate.Year - counterInfo.RestartDate.Year;
					if (yearDifference > 1)
					{
						needRestart = true;
					}
					else if (yearDifference == 1)
					{
						if (counterInfo.CurrentDate.Month > counterInfo.Month)
						{
							needRestart = true;
						}

						if (counterInfo.CurrentDate.Month == counterInfo.Month
							&& counterInfo.CurrentDate.Day >= counterInfo.Day)
						{
							needRestart = true;
						}
					}
					else
					{
						// In the same year, or when RestartDate lies in a later year, restart only
						// once the restart point is reached and the last restart is not already
						// inside the period that begins there.
						if (!IsCounterActive(counterInfo))
						{
							if (counterInfo.CurrentDate.Month > counterInfo.Month)
							{
								needRestart = true;
							}
							else if (counterInfo.CurrentDate.Month == counterInfo.Month
										&& counterInfo.CurrentDate.Day >= counterInfo.Day)
							{
								needRestart = true;
							}
						}
					}
					break;
				case CounterRestartConditions.MaxValueReached:
					// Reaching or passing the maximum yields StartWith instead of a value above
					// it.
					needRestart = counterInfo.CurrentCounterValue.CompareTo(counterInfo.MaxCounterValue) >= 0;
					break;
				default:
					throw new InvalidOperationException(Resources.Strings.Messages.WrongComparisonType);
			}

			counterInfo.NeedRestart = needRestart;

			return needRestart ? counterInfo.StartWith : (counterInfo.CurrentCounterValue + counterInfo.Step);
		}

		/// <summary>
		/// True when RestartDate lies from this year's restart point up to, but not including, next
		/// year's. Day and Month must form a valid date in both years, or the DateTime constructor
		/// throws.
		/// </summary>
		private static bool IsCounterActive(CounterInfo counterInfo)
		{
			DateTime currentStartDate = new DateTime(counterInfo.CurrentDate.Year, counterInfo.Month,
				counterInfo.Day);
			DateTime difference = new DateTime(counterInfo.CurrentDate.Year + 1, counterInfo.Month,
				counterInfo.Day);
			return ((counterInfo.RestartDate - currentStartDate).TotalMilliseconds >= 0 &&
					(counterInfo.RestartDate - difference).TotalMilliseconds < 0);
		}
	}
}
