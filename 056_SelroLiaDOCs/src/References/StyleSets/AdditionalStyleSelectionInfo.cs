/*
 * Holds extra per-item state for style selection: a critical-path flag, optional predicted and
 * compared date ranges, highlighted date-type ids and synced-object intervals. Instances are never
 * changed after construction; every Set or Clear method builds a new instance through the full
 * constructor, copying all other fields unchanged, so callers must use the returned object.
 */
using System;
using SelroLia.DOCs.Common.DataStructures.Intervals;

namespace SelroLia.DOCs.References.StyleSets
{
	public class AdditionalStyleSelectionInfo
	{
		/// <summary>
		/// The default state is off the critical path, with no predicted or compared dates and
		/// empty arrays, so both arrays start non-null.
		/// </summary>
		public AdditionalStyleSelectionInfo() : this(false, null, null, null, null, Array.Empty<Guid>(), Array.Empty<DateTimeInterval>())
		{

		}

		/// <summary>
		/// Values are stored as given; the arrays are kept by reference, so the new instance and
		/// the caller share the same array.
		/// </summary>
		public AdditionalStyleSelectionInfo(bool isPartOfCriticalPath, DateTime? predictedStart, DateTime? predictedEnd, DateTime? comparedStart,
			DateTime? comparedEnd, Guid[] highlightedDateTypes, DateTimeInterval[] syncedObjectIntervals)
		{
			IsPartOfCriticalPath = isPartOfCriticalPath;
			PredictedStart = predictedStart;
			PredictedEnd = predictedEnd;
			ComparedStart = comparedStart;
			ComparedEnd = comparedEnd;
			HighlightedDateTypes = highlightedDateTypes;
			SyncedObjectIntervals = syncedObjectIntervals;
		}

		/// <summary>
		/// Like the other Set and Clear methods, this leaves the current instance untouched and
		/// passes every other field to the new one.
		/// </summary>
		public AdditionalStyleSelectionInfo SetIsPartOfCriticalPath(bool isPartOfCriticalPath)
		{
			return new AdditionalStyleSelectionInfo(isPartOfCriticalPath, PredictedStart, PredictedEnd, ComparedStart,
				ComparedEnd, HighlightedDateTypes, SyncedObjectIntervals);
		}

		/// <summary>
		/// Start and end are set, and cleared by ClearPredictedPosition, as a pair, so these
		/// methods never leave just one of them null.
		/// </summary>
		public AdditionalStyleSelectionInfo SetPredictedPosition(DateTime start, DateTime end)
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, start, end, ComparedStart,
				ComparedEnd, HighlightedDateTypes, SyncedObjectIntervals);
		}

		public AdditionalStyleSelectionInfo ClearPredictedPosition()
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, null, null, ComparedStart,
				ComparedEnd, HighlightedDateTypes, SyncedObjectIntervals);
		}

		public AdditionalStyleSelectionInfo SetComparisionDates(DateTime start, DateTime end)
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, PredictedStart, PredictedEnd, start,
				end, HighlightedDateTypes, SyncedObjectIntervals);
		}

		public AdditionalStyleSelectionInfo ClearComparisionDates()
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, PredictedStart, PredictedEnd, null,
				null, HighlightedDateTypes, SyncedObjectIntervals);
		}

		public AdditionalStyleSelectionInfo SetHighlightedDateTypes(Guid[] highlightedDateTypes)
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, PredictedStart, PredictedEnd, ComparedStart,
				ComparedEnd, highlightedDateTypes, SyncedObjectIntervals);
		}

		public AdditionalStyleSelectionInfo SetSyncedObjectIntervals(DateTimeInterval[] syncedObjectIntervals)
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, PredictedStart, PredictedEnd,
				ComparedStart, ComparedEnd, HighlightedDateTypes, syncedObjectIntervals);
		}

		/// <summary>
		/// Clearing stores an empty array rather than null, matching the default constructor.
		/// </summary>
		public AdditionalStyleSelectionInfo ClearSyncedObjectIntervals()
		{
			return new AdditionalStyleSelectionInfo(IsPartOfCriticalPath, PredictedStart, PredictedEnd,
				ComparedStart, ComparedEnd, HighlightedDateTypes, Array.Empty<DateTimeInterval>());
		}

		public readonly bool IsPartOfCriticalPath;
		public readonly DateTime? PredictedStart;
		public readonly DateTime? PredictedEnd;
		public readonly DateTime? ComparedStart;
		public readonly DateTime? ComparedEnd;
		/// <summary>
		/// Readonly only fixes which array each field points to; the array contents can still be
		/// changed through that reference.
		/// </summary>
		public readonly DateTimeInterval[] SyncedObjectIntervals;
		public readonly Guid[] HighlightedDateTypes;
	}
}
