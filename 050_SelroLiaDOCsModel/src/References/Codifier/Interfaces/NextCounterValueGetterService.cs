/*
 * Computes the next counter value from a registered counter's stored state and the counter token's
 * settings. A counter that is not registered, or whose stored value is -1, starts at the
 * provider's StartValue with no step applied. Otherwise it rejects counters checked out by another
 * user and steps that are zero or negative. It then either adds Step or hands the calculation to
 * NullableCounterProvider. The result is a CounterInfo holding the key, the current time and the
 * new value.
 */
using System;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using SelroLia.DOCs.Model.References.Codifier.NumberElements;

namespace SelroLia.DOCs.Model.References.Codifier.Interfaces
{
	using Resources = SelroLia.DOCs.Resources;
	class NextCounterValueGetterService : INextCounterValueGetterService
	{
		public CounterInfo GetNextCounterValue(ICounter registeredCounter, ICounterTokenParametersValuesProvider provider)
		{
			// In this first-use result, StartWith, Step and the other settings stay at 0, and
			// NeedRestart stays false.
			if (!registeredCounter.HasRegistered || registeredCounter.Value == -1)
			{
				int startValue = provider.StartValue;
				return new CounterInfo
				{
					Key = registeredCounter.Key,
					CurrentCounterValue = startValue,
					CurrentDate = DateTime.Now
				};
			}

			if (registeredCounter.IsCheckedOut && !registeredCounter.IsCheckedOutByCurrentUser)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.CounterIsBusyTryLater);
			}

			bool isNullable = provider.IsNullable;
			int counterValue = registeredCounter.Value;
			DateTime lastRecordCreationDate = registeredCounter.LastRecordDate;
			DateTime restartDate = registeredCounter.RestartDate;

			int startValue1 = provider.StartValue;
			int step = provider.Step;
			int maxCounterValue = provider.MaxCounterValue;
			int restartDay = provider.RestartDay;
			int restartMonth = provider.RestartMonth;

			if (step <= 0)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.ZeroOrNegativeNumerationStepError);
			}

			var counterInfo = new CounterInfo
			{
				Key = registeredCounter.Key,
				CurrentCounterValue = counterValue,
				StartWith = startValue1,
				Step = step,
				MaxCounterValue = maxCounterValue,
				Day = restartDay,
				Month = restartMonth,
				LastRecordCreationDate = lastRecordCreationDate,
				CurrentDate = DateTime.Now,
				RestartDate = restartDate
			};

			if (!isNullable)
			{
				// Without a restart condition the value only grows: a stored 41 with Step 2 gives
				// 43, and no maximum is checked.
				counterInfo.CurrentCounterValue = counterValue + step;
			}
			else
			{
				int restartCondition = provider.NullableConditions;
				// The stored integer is cast to the enum unchecked; a value that matches no known
				// condition makes GetValueOfNullableCounter throw.
				counterInfo.RestartCondition = (CounterRestartConditions)restartCondition;
				counterInfo.CurrentCounterValue = NullableCounterProvider.GetValueOfNullableCounter(counterInfo);
			}

			return counterInfo;
		}
	}
}
