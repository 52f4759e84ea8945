/*
 * Finds the moment at which a given amount of weighted working time from a Calendar is used up,
 * either counting back from an end time or forward from a start time. Both public methods anchor
 * at an adjusted deadline and widen a search window step by step, with the window size estimated
 * by the statistic storage. Each window's working intervals are filled from the anchor outward,
 * and the unfilled remainder carries into the next window. A fill that succeeds is fed back to the
 * storage, and a search whose filled share drops below a minimal density returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Common
{
	public static class TimeFillCalculator
	{
		public static DateTime? GetStartTime( DateTime endTime, WorkTimeRoundMode mode, Calendar calendar, TimeSpan timeUsage, TimeFillStatisticStorage statisticStorage, TimeFillOptions options,
                                              Func<DateTimeInterval, IEnumerable<WeightedDateTimeInterval>> worktimeWeightGetter = null)
		{
		    // Infinite bounds cannot be shifted, so they are returned unchanged.
		    if( endTime == DateTimeInterval.PositiveInfinite || endTime == DateTimeInterval.NegativeInfinite)
                return endTime;

		    if (worktimeWeightGetter == null)
		    {
		        // The default getter wraps each working interval unchanged into a single weighted
		        // interval.
		        worktimeWeightGetter = x => new WeightedDateTimeInterval(x).AsEnumerable();
		    }

			DateTime deadlineLocal;

			switch( mode )
			{
				case WorkTimeRoundMode.Past:
					deadlineLocal = endTime;
					break;

				case WorkTimeRoundMode.Future:

					// In Future mode, if a work interval is found after endTime and does not
					// contain it, the deadline moves forward to that interval's start. Otherwise
					// endTime is kept.
					var innerInterval = calendar.FindWorkInterval( endTime, options.MinRangeForStatictics, Calendar.SearchDirection.After, false );
					deadlineLocal = innerInterval == null || innerInterval.Contains( endTime, false ) ? endTime : innerInterval.Start;

					break;

				default:
					throw new ArgumentOutOfRangeException( nameof( mode ), mode, null );
			}

            var to = deadlineLocal;
			// The first estimate uses the full usage and a zero-length span, because no part of
			// the range has been searched yet.
			var estimatedHoursLocal = statisticStorage.GetFillEstimationInHours( timeUsage, timeUsage, to, to );
			var from = to.AddHours( -estimatedHoursLocal );
			var notFilledTimeUsage = timeUsage;

			while( true )
			{
				var intervals = calendar.GetWorkingTimes( from, to, true ).ToArray();

				// notFilledTimeUsage is passed by ref, so each pass fills only the remainder left
				// by the windows already searched.
				var fillTryResult = TryFillStartCalendar( intervals.SelectMany( x => worktimeWeightGetter( x ) ).ToArray(), ref notFilledTimeUsage );

				if( fillTryResult != null )
				{
					var startDate = fillTryResult.Value;
					// Dropping the milliseconds rounds the start down to a whole second, for
					// example 09:15:30.700 becomes 09:15:30.
					startDate = startDate.AddMilliseconds( -startDate.Millisecond );

					statisticStorage.UpdateFillStatistic( startDate, deadlineLocal, timeUsage );

					// First throws if no interval contains startDate.
					var intervalIndex = Enumerable.Range( 0, intervals.Length ).First( x => intervals[ x ].Contains( startDate, true ) );

					switch( mode )
					{
                        case WorkTimeRoundMode.Past:

                            // In Past mode, a start that lands exactly on an interval's start is
                            // moved back to the end of the previous working interval. If this is
                            // the first interval in the window, the end of the previous interval
                            // found by the calendar is used instead.
                            if (intervals[intervalIndex].Start == startDate)
                            {
                                if (intervalIndex > 0)
                                {
                                    startDate = intervals[intervalIndex - 1].End;
                                }
                                else
                                {
                                    startDate = calendar.FindWorkInterval(startDate, options.MinRangeForStatictics, Calendar.SearchDirection.Previous, false)?.End ?? startDate;
                                }
                            }
                            
                            break;

						case WorkTimeRoundMode.Future:

							break;

						default:
							throw new ArgumentOutOfRangeException( nameof( mode ), mode, null );
					}

					return startDate;
				}

				var actualRange = deadlineLocal - from;

				// Density is checked only once the searched range exceeds MinRangeForStatictics.
				// For example, with 10h of usage and 4h still unfilled over a 60h range, the
				// density is 6/60 = 0.1, which gives null if MinimalSchedulerDensity is 0.2.
				if( actualRange > options.MinRangeForStatictics )
				{
					var density = ( timeUsage - notFilledTimeUsage ).TotalHours / actualRange.TotalHours;

					if( density < options.MinimalSchedulerDensity )
						return null;
				}

				var hours = statisticStorage.GetFillEstimationInHours( notFilledTimeUsage, timeUsage, from, deadlineLocal );
				// The next window ends where the last one began, so no working time is counted
				// twice.
				to = from;
				from = from.AddHours( -hours );
			}
		}

		public static DateTime? GetEndTime( DateTime startTime, WorkTimeRoundMode mode, Calendar calendar, TimeSpan timeUsage, TimeFillStatisticStorage statisticStorage, TimeFillOptions options,
                                            Func<DateTimeInterval, IEnumerable<WeightedDateTimeInterval>> worktimeWeightGetter = null)
		{
            if (startTime == DateTimeInterval.PositiveInfinite || startTime == DateTimeInterval.NegativeInfinite)
                return startTime;

            if (worktimeWeightGetter == null)
            {
                worktimeWeightGetter = x => new WeightedDateTimeInterval(x).AsEnumerable();
            }

            DateTime deadlineLocal;

			switch( mode )
			{
				case WorkTimeRoundMode.Past:

					var innerInterval = calendar.FindWorkInterval( startTime, options.MinRangeForStatictics, Calendar.SearchDirection.Before, false );
					deadlineLocal = innerInterval == null || innerInterval.Contains( startTime, false ) ? startTime : innerInterval.End;

					break;

				case WorkTimeRoundMode.Future:

					deadlineLocal = startTime;

					break;

				default:
					throw new ArgumentOutOfRangeException( nameof( mode ), mode, null );
			}

		    var from = deadlineLocal;
			var estimatedHoursLocal = statisticStorage.GetFillEstimationInHours( timeUsage, timeUsage, from, from );
			var to = from.AddHours( estimatedHoursLocal );
			var notFilledTimeUsage = timeUsage;

			while( true )
			{
				// Unlike GetStartTime, zero-length working intervals are dropped before filling.
				var intervals = calendar.GetWorkingTimes( from, to, true ).Where( x => x.Length > TimeSpan.Zero ).ToArray();

				var fillTryResult = TryFillEndCalendar( intervals.SelectMany( x => worktimeWeightGetter( x ) ).ToArray(), ref notFilledTimeUsage );

				if( fillTryResult != null )
				{
					var endDate = fillTryResult.Value;

					if( endDate.Millisecond != 0 )
					{
						// A fractional second rounds up to the next whole second, so 17:40:12.250
						// becomes 17:40:13.
						endDate = endDate.AddMilliseconds( -endDate.Millisecond ).AddSeconds( 1 );
					}

					statisticStorage.UpdateFillStatistic( deadlineLocal, endDate, timeUsage );

					// First throws if no interval contains endDate.
					var intervalIndex = Enumerable.Range( 0, intervals.Length ).First( x => intervals[ x ].Contains( endDate, true ) );

					switch( mode )
					{
						case WorkTimeRoundMode.Past:

							break;

						case WorkTimeRoundMode.Future:

                            // In Future mode, an end that lands exactly on an interval's end moves
                            // forward to the next interval's start. It falls back to the
                            // calendar's next interval when the window has none.
                            if (intervals[intervalIndex].End == endDate)
                            {
                                if (intervalIndex + 1 < intervals.Length)
                                {
                                    endDate = intervals[intervalIndex + 1].Start;
                                }
                                else
                                {
                                    endDate = calendar.FindWorkInterval(endDate, options.MinRangeForStatictics, Calendar.SearchDirection.Next, false)?.Start ?? endDate;
                                }
                            }

                            break;

						default:
							throw new ArgumentOutOfRangeException( nameof( mode ), mode, null );
					}

					return endDate;
				}

				var actualRange = to - deadlineLocal;

				if( actualRange > options.MinRangeForStatictics )
				{
					var density = ( timeUsage - notFilledTimeUsage ).TotalHours / actualRange.TotalHours;

					if( density < options.MinimalSchedulerDensity )
						return null;
				}

				// The estimate uses the remaining usage and the span already searched, then the
				// window is extended forward from its old end.
				var hours = statisticStorage.GetFillEstimationInHours( notFilledTimeUsage, timeUsage, deadlineLocal, to );
				from = to;
				to = to.AddHours( hours );
			}
		}

		/// <summary>
		/// Walks the intervals forward, consuming each interval's length multiplied by its weight.
		/// For example, 08:00–12:00 at weight 0.5 yields 2h; with 1h left it returns 08:00 + 1h/0.5
		/// = 10:00. If the usage is not used up, it returns null with the remainder reduced by
		/// every interval it consumed.
		/// </summary>
		private static DateTime? TryFillEndCalendar(WeightedDateTimeInterval[] workTimes, ref TimeSpan notFilledTimeUsage)
		{
			for (var i = 0; i < workTimes.Length; i++)
			{
				var time = workTimes[i].Interval;
				var weight = workTimes[i].Weight;

				var timeWeightedLength =
					TimeSpan.FromMilliseconds(time.Length.TotalMilliseconds * weight);

				if (timeWeightedLength >= notFilledTimeUsage)
				{
					return time.Start + TimeSpan.FromMilliseconds(notFilledTimeUsage.TotalMilliseconds / weight);
				}

				notFilledTimeUsage -= timeWeightedLength;
			}

			return default(DateTime?);
		}

		/// <summary>
		/// Mirrors TryFillEndCalendar, walking back from the latest interval and subtracting the
		/// weighted remainder from the interval's End.
		/// </summary>
		private static DateTime? TryFillStartCalendar(WeightedDateTimeInterval[] workTimes, ref TimeSpan notFilledTimeUsage)
		{
			for (var i = workTimes.Length - 1; i >= 0; i--)
			{
                var time = workTimes[i].Interval;
                var weight = workTimes[i].Weight;

                var timeWeightedLength =
					TimeSpan.FromMilliseconds(time.Length.TotalMilliseconds * weight);

				if (timeWeightedLength >= notFilledTimeUsage)
				{
					return time.End - TimeSpan.FromMilliseconds(notFilledTimeUsage.TotalMilliseconds / weight);
				}

				notFilledTimeUsage -= timeWeightedLength;
			}

			return default(DateTime?);
		}
	}
}
