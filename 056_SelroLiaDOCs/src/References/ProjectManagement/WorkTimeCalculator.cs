/*
 * Converts between date ranges and task durations using a work calendar. Durations are handled
 * either as plain working time or, when a project plans in steps, as counts of plan-step units.
 * Every duration travels as a DurationValue holding both a step count and a working TimeSpan. The
 * CalculateDelay family re-expresses a shift from one unit into another by building a concrete
 * start and end date and measuring it again. The CalculateEndDate and CalculateStartDate families
 * project a task's duration forward or backward. They may do this through the project's resources
 * manager when the project computes time by resources.
 */
using System;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public static class WorkTimeCalculator
	{
		public static DurationValue CalculateDuration(DateTime endDate, ITask task)
		{
            // Measures from the task's own start date; without a project, planning in steps is off
            // and no mode or unit is passed.
            return CalculateDuration(task.StartDate, endDate, task.Project?.PlanInDays == true, task.Project?.PlanInDaysCalculationMode, task.Project?.PlanStepUnit, task.WorkTimeManager);
        }

		public static DurationValue CalculateDuration(DateTime startDate, DateTime endDate, bool planInDays, PlanInDaysCalculationMode? calculationMode = null, Unit planStepUnit = null, WorkTimeManager timeManager = null)
		{
			return CalculateDuration(startDate, endDate, planInDays, calculationMode, planStepUnit, timeManager, true, null);
		}

		public static DurationValue CalculateDuration(DateTime startDate, DateTime endDate, ITask task, WorkTimeManager timeManager, IWorkTimeChangeCollection calendarChanges)
		{
			// Passes chainCalc false, so both parts of the result come straight from the calendar
			// with the given changes.
			return CalculateDuration(startDate, endDate, task.Project?.PlanInDays == true, task.Project?.PlanInDaysCalculationMode, task.Project?.PlanStepUnit, timeManager, false, calendarChanges);
		}

		private static DurationValue CalculateDuration(DateTime startDate, DateTime endDate, bool planInDays, PlanInDaysCalculationMode? calculationMode, Unit planStepUnit, WorkTimeManager timeManager, bool chainCalc, IWorkTimeChangeCollection calendarChanges)
		{
			// Equal dates short-circuit to zero, so none of the rounding below applies.
			if (startDate == endDate)
			{
				return new DurationValue
				{
					Days = 0,
					TimeSpan = TimeSpan.Zero
				};
			}

			bool normalOrder = startDate <= endDate;

			// Measurement always runs forward; a reversed range is swapped here and the result is
			// negated at the end, e.g. Monday back to Friday gives the Friday-to-Monday value with
			// both parts negative.
			if (!normalOrder)
			{
				var t = startDate;
				startDate = endDate;
				endDate = t;
			}

			// Rounding happens only when planning in steps with a mode given; a null mode leaves
			// both dates as they are.
			if (planInDays && calculationMode != null)
			{
				switch (calculationMode.GetValueOrDefault())
				{
					case PlanInDaysCalculationMode.Precision:
						break;
					case PlanInDaysCalculationMode.FullRound:
                        startDate = PlanInStepWorktimeCalculator.Floor(startDate, planStepUnit);
						endDate = PlanInStepWorktimeCalculator.FloorDateWithStep(endDate, planStepUnit);
						break;
					default:
						// Any mode other than the two handled ones is rejected.
						throw new ArgumentOutOfRangeException(nameof(calculationMode), calculationMode, null);
				}
			}

			var result = CalcDurationValue(startDate, endDate, planInDays, planStepUnit, timeManager, chainCalc, calendarChanges);

			if (!normalOrder)
			{
				result.TimeSpan = -result.TimeSpan;
                result.Days = -result.Days;
			}

			return result;
		}

		private static DurationValue CalcDurationValue(DateTime start, DateTime end, bool planInDays, Unit planStepUnit, WorkTimeManager timeManager, bool chainCalc, IWorkTimeChangeCollection calendarChanges)
		{
			var durationValue = new DurationValue();

			// In chained mode one part is computed and the other derived from it, so the two stay
			// consistent. In plan-in-days mode steps come first; otherwise working time comes
			// first.
			if (chainCalc)
			{
				if (planInDays)
				{
                    // Only this call and the time-based one receive the calendar changes; the
                    // conversions in this branch do not.
                    durationValue.Days = PlanInStepWorktimeCalculator.CalcDurationInDays(timeManager, start, end, planStepUnit, calendarChanges);
					durationValue.TimeSpan = PlanInStepWorktimeCalculator.ConvertDaysToTimeSpan(timeManager, start, durationValue.Days, planStepUnit);
				}
				else
				{
					durationValue.TimeSpan = timeManager.CalcTaskDuration(start, end, calendarChanges);
					durationValue.Days = PlanInStepWorktimeCalculator.ConvertTimeSpanToDays(timeManager, start, durationValue.TimeSpan, planStepUnit);
				}
			}
			else
			{
                // Unchained mode computes steps and working time independently from the calendar
                // with the same changes.
                durationValue.Days = PlanInStepWorktimeCalculator.CalcDurationInDays(timeManager, start, end, planStepUnit, calendarChanges);
				durationValue.TimeSpan = timeManager.CalcTaskDuration(start, end, calendarChanges);
			}

			return durationValue;
		}

        internal static int CalculateDelay(
			DateTime startDate, int durationInStep,
			PlanInDaysCalculationMode? calculationMode, Unit oldUnit, Unit unit, WorkTimeManager timeManager)
        {
			// Converts a shift of durationInStep steps of oldUnit into a step count in unit.
			return CalculateDelay(startDate, new DurationValue { Days = durationInStep }, false, true, calculationMode, oldUnit, unit, timeManager).Days;
        }

        internal static TimeSpan CalculateDelay(
			DateTime startDate, int durationInStep, 
			PlanInDaysCalculationMode? calculationMode, Unit oldUnit, WorkTimeManager timeManager)
		{
			// Converts a shift of durationInStep steps of oldUnit into working time.
			return CalculateDelay(startDate, new DurationValue { Days = durationInStep }, false, false, calculationMode, oldUnit, null, timeManager).TimeSpan;
        }
        
		internal static int CalculateDelay(
			DateTime startDate, TimeSpan duration,
			PlanInDaysCalculationMode? calculationMode, Unit unit, WorkTimeManager timeManager)
		{
			// Converts a working-time shift into a step count in unit.
			return CalculateDelay(startDate, new DurationValue { TimeSpan = duration }, true, true, calculationMode, null, unit, timeManager).Days;
        }

		private static DurationValue CalculateDelay(DateTime startDate, DurationValue duration, 
			bool convertFromTime, bool convertToDays, PlanInDaysCalculationMode? calculationMode,
			Unit oldUnit, Unit unit, WorkTimeManager timeManager)
		{
            DateTime endDate;

            if (convertFromTime)
            {
                // A time-based shift just runs the calendar forward from the start date.
                endDate = timeManager.CalcTaskEndTime(startDate, duration.TimeSpan);
            }
            else
            {
                // For a step-based shift, both ends are snapped to step edges of oldUnit. A
                // negative count snaps to step ends, a positive one to step starts.
                bool negativeDelay = duration.Days < 0;
                startDate = GetStepEdgeDate(startDate, negativeDelay, oldUnit, timeManager);
                endDate = PlanInStepWorktimeCalculator.CalcTaskEndTime(timeManager, startDate, duration.Days, oldUnit);
                endDate = GetStepEdgeDate(endDate, negativeDelay, oldUnit, timeManager);
            }

            if (convertToDays)
            {
                return CalculateSteps(startDate, endDate, calculationMode, unit, timeManager);
            }
            else
            {
				// Working time is measured with planning in steps off. A negative shift leaves the
				// end before the start, and the swap in CalculateDuration then yields a negative
				// TimeSpan.
				return CalculateDuration(startDate, endDate, false, calculationMode, unit, timeManager);
            }
		}

		private static DateTime GetStepEdgeDate(DateTime date, bool isNegativeDelay, Unit unit, WorkTimeManager timeManager)
		{
			if (isNegativeDelay)
			{
                // For backward shifts the date is pushed to its step's end. If that instant is not
                // working time, it is moved one tick back through the calendar.
                date = PlanInStepWorktimeCalculator.RoundEndDate(date, unit);

                if (!timeManager.IsIncludedInWorkingInterval(date, true))
                {
                    date = timeManager.CalcTaskEndTime(date, TimeSpan.FromTicks(-1));
                }

				return date;
            }

			// Forward shifts first move to the next working time, then to the start of that step.
			return  PlanInStepWorktimeCalculator.RoundStartDate(timeManager.GetNextWorkTime(date), unit);
        }

		private static DurationValue CalculateSteps(DateTime startDate, DateTime endDate, 
			PlanInDaysCalculationMode? calculationMode, Unit unit, WorkTimeManager timeManager)
        {
			DateTime roundedStartDate;
            // A start later than the end means the shift goes backward.
            var negativeDelay = startDate > endDate;

            if (negativeDelay)
			{
				roundedStartDate = PlanInStepWorktimeCalculator.RoundStartDate(startDate, unit);
			}
			else
			{
				roundedStartDate = PlanInStepWorktimeCalculator.RoundEndDate(startDate, unit);
			}

			// An end beyond the boundary of the start's own step counts. The start is moved one
			// whole step toward the end, and the rest is measured in plan-in-days mode. For
			// negative shifts the measured range is reversed, so the step count comes back
			// negative.
			if (negativeDelay && endDate < roundedStartDate)
			{
                DateTime newEndDate = PlanInStepWorktimeCalculator.RoundEndDate(roundedStartDate, unit);
				newEndDate = PlanInStepWorktimeCalculator.CalcTaskEndTime(timeManager, newEndDate, -1, unit);
                return CalculateDuration(newEndDate, endDate, true, calculationMode, unit, timeManager);
            }
            else if (!negativeDelay && endDate > roundedStartDate)
			{
                DateTime newStartDate = PlanInStepWorktimeCalculator.RoundStartDate(roundedStartDate, unit);
                newStartDate = PlanInStepWorktimeCalculator.CalcTaskEndTime(timeManager, newStartDate, 1, unit);
				return CalculateDuration(newStartDate, endDate, true, calculationMode, unit, timeManager);
			}

            // An end inside the same step as the start is a shift of zero steps.
            return new DurationValue();
		}

		/// <summary>
		/// Days holds a count of plan steps and TimeSpan holds working time; callers read whichever
		/// part fits the project's planning mode.
		/// </summary>
		public struct DurationValue
		{
			public int Days;
			public TimeSpan TimeSpan;
		}

		#region Calculates EndDate
		
		public static DateTime CalculateEndDate(DateTime startDate, double durationMultiplier, ITask task)
		{
			return CalculateEndDate(startDate, durationMultiplier, task, null);
		}

		public static DateTime CalculateEndDate(DateTime startDate, ITask task)
		{
			return CalculateEndDate(startDate, task, null);
		}

		public static DateTime CalculateEndDate(DateTime startDate, ITask task, IWorkTimeChangeCollection calendarChanges)
		{
			return CalculateEndDate(startDate, 1, task, calendarChanges);
		}

		public static DateTime CalculateEndDate(DateTime startDate, double durationMultiplier, ITask task, 
			IWorkTimeChangeCollection calendarChanges)
		{
			// Resource-based scheduling wins over the other modes. The result is clamped: if the
			// next workday start after d falls before startDate, d is used, or startDate when d is
			// earlier too.
			if (task.Project?.CalcTimeByResources == true)
			{
				var rm = task.Project.ResourcesManager;
				rm.MakeLoaded();
                var d = rm.CalcEndDateByResourceUsage(task, startDate, durationMultiplier);
				var nextWorkDayStart = task.WorkTimeManager.GetNextWorkDayStart(d);

				return nextWorkDayStart < startDate ? d < startDate ? startDate : d : nextWorkDayStart;
			}

			if (task.Project?.PlanInDays == true)
			{
				var durationInDays = task.DurationInDays;
				// A zero or negative step count leaves the end on the start date.
				if (durationInDays <= 0)
					return startDate;
				Unit unit = task.Project.PlanStepUnit;
				// The first step is the start step itself, so n steps advance n-1; for example, 5
				// steps with multiplier 1.5 advance (int)(4*1.5)=6, and 1 step advances 0 and just
				// rounds to the step end.
				var durationInUnits = (int) (Math.Max(durationInDays - 1, 0)*durationMultiplier);
				switch (task.Project.PlanInDaysCalculationMode)
				{
					case PlanInDaysCalculationMode.Precision:
						break;
					case PlanInDaysCalculationMode.FullRound:
                        // Full rounding first snaps the start to its step start, so the end is
                        // counted in whole steps.
                        startDate = PlanInStepWorktimeCalculator.RoundStartDate(startDate, unit);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

                return PlanInStepWorktimeCalculator.RoundEndDate(
					PlanInStepWorktimeCalculator.CalcTaskEndTime(task.WorkTimeManager, startDate, durationInUnits, unit, calendarChanges), unit);
			}
			// Plain planning scales the working duration by the multiplier and runs the calendar
			// with any changes given.
			return task.WorkTimeManager.CalcTaskEndTime(startDate, TimeSpan.FromSeconds(durationMultiplier*task.Duration.TotalSeconds), calendarChanges);
		}

		#endregion

		#region Calculate StartDate

		public static DateTime CalculateStartDate(DateTime endDate, ITask task)
		{
			return CalculateStartDate(endDate, 1, task);
		}

		public static DateTime CalculateStartDate(DateTime endDate, double durationMultiplier, ITask task)
		{
			if (task.Project?.CalcTimeByResources == true)
			{
				var rm = task.Project.ResourcesManager;
				rm.MakeLoaded();
                var d = rm.CalcStartDateByResourceUsage(task, endDate, durationMultiplier);
				var nextWorkDayStart = task.WorkTimeManager.GetNextWorkDayStart(d);

				// Mirrors the end-date clamp: the result never goes past endDate.
				return nextWorkDayStart > endDate ? d > endDate ? endDate : d : nextWorkDayStart;
			}

			if (task.Project?.PlanInDays == true)
			{
				var durationInDays = task.DurationInDays;
				if (durationInDays <= 0)
					return endDate;
				Unit unit = task.Project.PlanStepUnit;
				// Counted as in CalculateEndDate: n steps move back n-1 whole steps.
				var durationInUnits = (int) (Math.Max(durationInDays - 1, 0)*durationMultiplier);
				switch (task.Project.PlanInDaysCalculationMode)
				{
					case PlanInDaysCalculationMode.Precision:
						break;
					case PlanInDaysCalculationMode.FullRound:
                        endDate = PlanInStepWorktimeCalculator.RoundEndDate(endDate, unit);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
                // The calendar changes are not applied here; the step start found is moved to the
                // next working time.
                var date = PlanInStepWorktimeCalculator.RoundStartDate(PlanInStepWorktimeCalculator.CalcTaskStartTime(task.WorkTimeManager, endDate, durationInUnits, unit), unit);
				return task.WorkTimeManager.GetNextWorkTime(date);
			}
			return task.WorkTimeManager.CalculateTaskStartTime(endDate, TimeSpan.FromSeconds(durationMultiplier*task.Duration.TotalSeconds));
		}

		#endregion

        public static DateTime CalculateStartDate(DateTime startDate, DurationValue shift, ITask task)
        {
            return CalculateStartDate(startDate, shift, task.Project?.PlanInDays == true, task.Project?.PlanStepUnit, task.WorkTimeManager);
        }

		/// <summary>
		/// Shifts a date by a DurationValue: in step mode by its step count, otherwise by its
		/// TimeSpan, going forward or backward by its sign. The result is then moved to the next
		/// working time.
		/// </summary>
		public static DateTime CalculateStartDate(DateTime startDate, 
			DurationValue shift, bool planInDays, Unit planStepUnit, WorkTimeManager timeManager)
		{
			var endDate = planInDays ? PlanInStepWorktimeCalculator.CalcTaskEndTime(timeManager, 
                startDate, shift.Days, planStepUnit) : shift.TimeSpan >= TimeSpan.Zero ? 
					timeManager.CalcTaskEndTime(startDate, shift.TimeSpan) : 
					timeManager.CalculateTaskStartTime(startDate, -shift.TimeSpan);
			return timeManager.GetNextWorkTime(endDate);
		}
    }
}
