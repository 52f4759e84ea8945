/*
 * Recomputes the dates of composite project elements (projects, branches and tasks with children)
 * so that each one spans its children, then applies the corrections the user confirms. GetChanges
 * walks each root's tree and records ChangeInfo entries, working on in-memory date dictionaries
 * rather than the elements themselves. When date-anchored control points exist, it runs a second
 * pass over copied dictionaries that also counts those points. RunImpl gathers both passes, asks
 * for confirmation and keeps one pass's set. ApplyChanges then writes the dates through a shared
 * save set. The static _changeFixedDates answer is shared state that GetChanges resets for each
 * root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.Operations;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Utils;
using ProjectManagementMessages = SelroLia.DOCs.Resources.ProjectManagement.Messages;

namespace SelroLia.DOCs.Model.Operations
{
	public static class CompositeWorkTimesToChildrenAdjuster
	{
		/// <summary>
		/// The values are 0 to 4 in order, so CheckElementDatesFull can OR Start (1) with End (2)
		/// to get Both (3).
		/// </summary>
		public enum ChangeMode
		{
			None,
			Start,
			End,
			Both,
			RecalcPosition
		}

		public interface IChangesConfirmationService
		{
			/// <summary>
			/// A result of None cancels the run. All selects the changes from the control-point
			/// pass; any other result selects the plain pass.
			/// </summary>
			DateChangesProcessMode Confirm(List<ChangeInfo> changes, bool includeControlPoints);
		}

		/// <summary>
		/// Holds one proposed date correction, capturing the element's current dates as OldStart
		/// and OldEnd at construction.
		/// </summary>
		public class ChangeInfo
		{
			public ChangeInfo(ProjectElement element, DateTime newStart, DateTime newEnd, ChangeMode mode)
			{
				Element = element;
				// Reads Value directly, so this assumes both dates are set on the element.
				OldStart = element.StartDate.Value;
				OldEnd = element.EndDate.Value;
				NewStart = newStart;
				NewEnd = newEnd;
				Mode = mode;
			}

			public ChangeInfo(ProjectElement element, DateTime newStart, DateTime newEnd, ChangeMode mode,
				bool controlPointsIncluded)
				: this(element, newStart, newEnd, mode)
			{
				this.ControlPointsIncluded = controlPointsIncluded;
			}

			/// <summary>
			/// Compares only calendar days, so a time-of-day shift alone does not count as a date
			/// change.
			/// </summary>
			public bool IsDateChanged => (OldStart.Date != NewStart.Date) || (OldEnd.Date != NewEnd.Date);
			public ProjectElement Element { get; }
			public DateTime OldStart { get; }
			public DateTime OldEnd { get; }
			public DateTime NewStart { get; }
			public DateTime NewEnd { get; }
			public ChangeMode Mode { get; }
			public bool ControlPointsIncluded { get; }

			/// <summary>
			/// SkipNulls drops the text for a side whose date did not actually change, so Both can
			/// still yield a single string.
			/// </summary>
			public string[] GetChangeText(bool? fullDate = null)
			{
				return this.GetChangeTextImpl(fullDate).SkipNulls().ToArray();
			}

			private string[] GetChangeTextImpl(bool? fullDate)
			{
				string startText = GetDateDiffText(OldStart, NewStart, fullDate);
				string startToolTip = startText == null ? null : ProjectManagementMessages.StartDatesToolTipText + " " + startText;
				string endText = GetDateDiffText(OldEnd, NewEnd, fullDate);
				string endToolTip = endText == null ? null : ProjectManagementMessages.EndDatesToolTipText + " " + endText;
				switch (Mode)
				{
					case ChangeMode.None:
						return Array.Empty<string>();
					case ChangeMode.Start:
					// A recalculated control point keeps start equal to end, so only the start
					// text is shown.
					case ChangeMode.RecalcPosition:
						return new[] { startToolTip };
					case ChangeMode.End:
						return new[] { endToolTip };
					case ChangeMode.Both:
						return new[] { startToolTip, endToolTip };
					default:
						// Reached only for enum values outside the five declared ones.
						throw new ArgumentOutOfRangeException();
				}
			}

			private string GetDateDiffText(DateTime oldDate, DateTime newDate, bool? fullDate)
			{
				if (oldDate == newDate)
				{
					return null;
				}

				// When fullDate is not given, the calendar date is shown only if the day differs;
				// 9:00 to 17:00 on the same day gives just the two times.
				bool fullDateValue = fullDate ?? (oldDate.Date != newDate.Date);
				if (fullDateValue)
				{
					return $"{oldDate.Date.ToShortDateString()} {oldDate.TimeOfDay} -> {newDate.Date.ToShortDateString()} {newDate.TimeOfDay}";
				}
				else
				{
					return $"{oldDate.TimeOfDay} -> {newDate.TimeOfDay}";
				}
			}

			public override string ToString()
			{
				return Element.Name + " " + string.Join(" ", GetChangeText());
			}
		}

		/// <summary>
		/// Remembers the user's answer about moving fixed dates, so the question is asked at most
		/// once per root processed by GetChanges.
		/// </summary>
		private static bool? _changeFixedDates;

		private static bool RunImpl(ProjectElement[] rootElements, IUserInteractionService userInteractionService,
			IWaitingService waitingService, ReferenceObjectSaveSet saveSet, IChangesConfirmationService changesConfirmationService)
		{
			ProjectElement firstElement = rootElements[0];
			string progressMessage = firstElement.Class.IsProject
				? ProjectManagementMessages.ProjectReading
				: ProjectManagementMessages.ProjectBranchReading;
			// A false result from NextStep means the user cancelled, so the run stops before any
			// change is collected.
			if (!waitingService.NextStep(string.Format(progressMessage, firstElement)))
			{
				return false;
			}

			List<ChangeInfo>[] groupChanges =
				rootElements.Select(x => GetChanges(userInteractionService, waitingService, x)).ToArray();
			// GetChanges returns null when cancelled mid-walk, so one cancelled root aborts the
			// whole run.
			if (groupChanges.Any(x => x == null))
			{
				return false;
			}

			var changes = groupChanges.SelectMany(x => x).ToList();
			if (changes.Count == 0)
			{
				userInteractionService.ShowMessage(ProjectManagementMessages.CorrectionNotRequaredText, string.Empty);
				return false;
			}

			bool forceControlPointsCorrection = false;
			// True when every collected change came from the control-point pass, meaning nothing
			// needs fixing without absolute-date control points; the user is then asked whether to
			// correct those.
			if (!changes.Where(x => !x.ControlPointsIncluded).Any())
			{
				string question = ProjectManagementMessages.CorrectionNotRequaredText + "." + Environment.NewLine +
								  ProjectManagementMessages.AbsoluteDateControlPointsCorrectionQuestion;
				UserChoice result = userInteractionService.ShowQuestion(question);
				if (result != UserChoice.Yes)
				{
					return false;
				}

				forceControlPointsCorrection = true;
			}

			DateChangesProcessMode changesProcessing = changesConfirmationService.Confirm(changes, forceControlPointsCorrection);
			if (changesProcessing == DateChangesProcessMode.None)
			{
				return false;
			}

			IEnumerable<ChangeInfo> changesToProcess = changes
				.Where(x => x.ControlPointsIncluded == (changesProcessing == DateChangesProcessMode.All) && x.Mode != ChangeMode.None);
			return !changesToProcess.IsNullOrEmpty() && ApplyChanges(changesToProcess, waitingService, saveSet);
		}

		private static bool ApplyChanges(IEnumerable<ChangeInfo> changes, IWaitingService waitingService,
			ReferenceObjectSaveSet saveSet)
		{
			// Date changes are applied first and control-point recalculation second. This way
			// every parent whose dates change has already been modified before its control points
			// are recalculated.
			foreach (ChangeInfo changeInfo in changes.Where(x => x.Mode != ChangeMode.RecalcPosition))
			{
				string progressMessage = changeInfo.Element.Class.IsProject
					? ProjectManagementMessages.ProjectSqueezing
					: ProjectManagementMessages.TaskSqueezing;
				if (!waitingService.NextStep(string.Format(progressMessage, changeInfo.Element)))
				{
					return false;
				}

				switch (changeInfo.Mode)
				{
					case ChangeMode.Start:
						changeInfo.Element.Modify(o =>
						{
							o.StartDate.Value = changeInfo.NewStart;
						}, saveSet : saveSet);
						break;
					case ChangeMode.End:
						changeInfo.Element.Modify(o =>
						{
							o.EndDate.Value = changeInfo.NewEnd;
						}, saveSet: saveSet);
						break;
					case ChangeMode.Both:
						changeInfo.Element.Modify(o =>
						{
							o.SetDatesIfAllowedWithoutComply(changeInfo.NewStart, changeInfo.NewEnd);
						}, saveSet: saveSet);
						break;
					default:
						// None and RecalcPosition are filtered out earlier, so only unexpected
						// values reach this.
						throw new ArgumentOutOfRangeException();
				}
			}

			// OfType skips any RecalcPosition entry whose element is not a
			// ControlPointReferenceObject.
			foreach (ControlPointReferenceObject controlPoint in changes.Where(x => x.Mode == ChangeMode.RecalcPosition)
				.Select(x => x.Element).OfType<ControlPointReferenceObject>())
			{
				controlPoint.Modify(x =>
				{
					x.RecalcParameters();
				}, saveSet: saveSet);
			}

			return true;
		}

		private static List<ChangeInfo> GetChanges(IUserInteractionService userInteractionService,
			IWaitingService waitingService, ProjectElement rootElement)
		{
			var objectsTree = Tree<ProjectElement>.CreateTreeByRoot(rootElement, null);
			// CheckElementDates reads children from the dictionaries and writes the element's own
			// entry. If children come before parents in this order, a child's corrected dates feed
			// into its parent's check. Control points are left out because they are never adjusted
			// to span children.
			ProjectElement[] projectElementsDepthSorted = objectsTree.GetSortedByDepthObjects(true)
				.Where(x => !x.Class.IsControlPoint).ToArray();

			bool includeControlPoints =
				objectsTree.Objects.Any(x => x is ControlPointReferenceObject c && c.OffsetType.Value == (int)ControlPointReferenceObject.OffsetTypeEnum.Date);
			// ToDictionary throws if two objects in the tree share a Guid.
			Dictionary<Guid, DateTime> startTimes = objectsTree.Objects.ToDictionary(x => x.Guid, x => x.StartDate.Value);
			Dictionary<Guid, DateTime> endTimes = objectsTree.Objects.ToDictionary(x => x.Guid, x => x.EndDate.Value);

			Dictionary<Guid, DateTime> startTimesControlPointsIncluded = null;
			Dictionary<Guid, DateTime> endTimesControlPointsIncluded = null;

			if (includeControlPoints)
			{
				// Copies keep the two passes independent, so corrections counting control points
				// never leak into the plain pass.
				startTimesControlPointsIncluded = new Dictionary<Guid, DateTime>(startTimes);
				endTimesControlPointsIncluded = new Dictionary<Guid, DateTime>(endTimes);
			}

			_changeFixedDates = null;
			var changes = new List<ChangeInfo>();
			foreach (ProjectElement projectElement in projectElementsDepthSorted)
			{
				string progressMessage = projectElement.Class.IsProject
					? ProjectManagementMessages.ProjectSqueezing
					: ProjectManagementMessages.TaskSqueezing;
				if (!waitingService.NextStep(string.Format(progressMessage, projectElement)))
				{
					return null;
				}

				CheckElementDates(projectElement, startTimes, endTimes, userInteractionService, changes, false);
				if (includeControlPoints)
				{
					CheckElementDates(projectElement, startTimesControlPointsIncluded, endTimesControlPointsIncluded, userInteractionService, changes, true);
				}
			}

			// Runs after every element is checked, so parents' final dates in the dictionaries are
			// used.
			CheckControlPoints(changes, startTimes, endTimes, false);

			if (includeControlPoints)
			{
				CheckControlPoints(changes, startTimesControlPointsIncluded, endTimesControlPointsIncluded, true);
			}

			return changes;
		}

		private static void CheckControlPoints(List<ChangeInfo> changes, Dictionary<Guid, DateTime> startTimes,
			Dictionary<Guid, DateTime> endTimes, bool isControlPointsIncluded)
		{
			// ToArray materializes the list before the loop adds to changes, avoiding modification
			// during enumeration. Distinct collapses a parent that appears in both passes.
			ControlPointReferenceObject[] controlPoints = changes.SelectMany(x => x.Element.Children.OfType<ControlPointReferenceObject>()
					.Where(a => (ControlPointReferenceObject.OffsetTypeEnum)a.OffsetType.Value != ControlPointReferenceObject.OffsetTypeEnum.Date))
				.Distinct()
				.ToArray();
			foreach (ControlPointReferenceObject controlPoint in controlPoints)
			{
				// Only control points offset from their parent, not pinned to a date, are
				// recalculated, using the parent's adjusted start and end.
				DateTime startTime = controlPoint.CalcTimeFromParent(startTimes[controlPoint.Parent.Guid],
					endTimes[controlPoint.Parent.Guid]);
				if (startTime != controlPoint.StartDate.Value)
				{
					changes.Add(new ChangeInfo(controlPoint, startTime, startTime, ChangeMode.RecalcPosition, isControlPointsIncluded));
				}
			}
		}

		private static void CheckElementDates(ProjectElement element, Dictionary<Guid, DateTime> startTimes,
			Dictionary<Guid, DateTime> endTimes, IUserInteractionService userInteractionService,
			List<ChangeInfo> changes, bool includeControlPoints)
		{
			// Only non-control-point children define the span; date-anchored control points are
			// added in the second pass.
			ProjectElement[] children = element.Children.OfType<ProjectElement>()
				.Where(x => !x.Class.IsControlPoint)
				.ToArray();

			ControlPointReferenceObject[] controlPoints = null;
			if (includeControlPoints)
			{
				controlPoints = element.Children.OfType<ControlPointReferenceObject>()
					.Where(x => x.OffsetType.Value == (int)ControlPointReferenceObject.OffsetTypeEnum.Date)
					.ToArray();
			}

			bool haveControlPoints = !controlPoints.IsNullOrEmpty();

			if (children.Length == 0 && !haveControlPoints)
			{
				return;
			}

			// The extreme seeds let control points alone set the span when there are no children.
			DateTime startDate = DateTime.MaxValue, endDate = DateTime.MinValue;
			if (children.Length > 0)
			{
				startDate = children.Select(x => startTimes[x.Guid]).Min();
				endDate = children.Select(x => endTimes[x.Guid]).Max();
			}

			bool isControlPointStart = false, isControlPointEnd = false;
			if (includeControlPoints & haveControlPoints)
			{
				DateTime cpStart = controlPoints.Select(x => startTimes[x.Guid]).Min();
				DateTime cpEnd = controlPoints.Select(x => endTimes[x.Guid]).Max();
				// The flags record that a bound came from a control point. The element is then
				// widened to reach that bound, but never shrunk toward it.
				if (cpStart < startDate)
				{
					isControlPointStart = true;
					startDate = cpStart;
				}

				if (cpEnd > endDate)
				{
					isControlPointEnd = true;
					endDate = cpEnd;
				}
			}

			Guid elementGuid = element.Guid;
			DateTime elementStart = startTimes[elementGuid];
			DateTime elementEnd = endTimes[elementGuid];

			if (elementStart == startDate && elementEnd == endDate)
			{
				return;
			}

			// With neither date fixed, both sides are corrected without asking.
			if (!element.StartFixed.Value && !element.EndFixed.Value)
			{
				CheckElementDatesFull();
				return;
			}

			if (!_changeFixedDates.HasValue)
			{
				_changeFixedDates = userInteractionService.ShowQuestion(ProjectManagementMessages.ChangeFixDates) ==
				                    UserChoice.Yes;
			}

			if (_changeFixedDates.Value)
			{
				CheckElementDatesFull();
				return;
			}

			// Without consent to move fixed dates, at most one side is corrected, with start
			// preferred over end. The recorded change still carries both computed bounds.
			if (!element.StartFixed.Value && elementStart != startDate && element.AllowModifyStartDate)
			{
				ChangeMode result = CheckElementStart(isControlPointStart, elementStart, startDate, startTimes, elementGuid);
				if (result != ChangeMode.None)
				{
					changes.Add(new ChangeInfo(element, startDate, endDate, result, includeControlPoints));
				}
			}
			else if (!element.EndFixed.Value && elementEnd != endDate && element.AllowModifyEndDate)
			{
				ChangeMode result = CheckElementEnd(isControlPointEnd, elementEnd, endDate, endTimes, elementGuid);
				if (result != ChangeMode.None)
				{
					changes.Add(new ChangeInfo(element, startDate, endDate, result, includeControlPoints));
				}
			}

			void CheckElementDatesFull()
			{
				ChangeMode result = CheckElementStart(isControlPointStart, elementStart, startDate, startTimes, elementGuid);
				// Example: start corrected (Start = 1) and end corrected (End = 2) combine to Both
				// (3); None (0) with End gives End.
				result |= CheckElementEnd(isControlPointEnd, elementEnd, endDate, endTimes, elementGuid);
				if (result != ChangeMode.None)
				{
					changes.Add(new ChangeInfo(element, startDate, endDate, result, includeControlPoints));
				}
			}
		}

		private static ChangeMode CheckElementStart(bool isControlPointStart, DateTime elementStart,
			DateTime startDate, Dictionary<Guid, DateTime> startTimes, Guid elementGuid)
		{
			// A bound from children always replaces the start, moving it earlier or later. A bound
			// from a control point applies only if the element starts after it; for example, a
			// point on the 5th moves a start on the 8th but not one on the 3rd.
			if (!isControlPointStart || elementStart > startDate)
			{
				// Writing into the dictionary makes the corrected date visible to the parent's
				// later check.
				startTimes[elementGuid] = startDate;
				return ChangeMode.Start;
			}

			return ChangeMode.None;
		}

		private static ChangeMode CheckElementEnd(bool isControlPointEnd, DateTime elementEnd, DateTime endDate,
			Dictionary<Guid, DateTime> endTimes, Guid elementGuid)
		{
			// Mirrors CheckElementStart: a control-point end only extends the element's end, never
			// pulls it back.
			if (!isControlPointEnd || elementEnd < endDate)
			{
				endTimes[elementGuid] = endDate;
				return ChangeMode.End;
			}

			return ChangeMode.None;
		}

		public static bool CanRun(ProjectElement[] selectedObjects)
		{
			// True if any selected element qualifies; an empty selection gives false.
			return selectedObjects.Any(CanRun);
		}

		private static bool CanRun(ProjectElement rootElement)
		{
			// Requires a non-null root with children, parameter access outside the Plan state, and
			// at least one child that is either not a control point or a date-anchored one.
			return rootElement is { HasChildren: true } && HasAccess(rootElement, ProjectAccesses.Parameters) &&
			       rootElement.Children.OfType<ProjectElement>().Any(x =>
				       x.Class.IsControlPoint ? x is ControlPointReferenceObject c && (ControlPointReferenceObject.OffsetTypeEnum) c.OffsetType.Value == ControlPointReferenceObject.OffsetTypeEnum.Date : true);
		}

		private static bool HasAccess(ProjectElement projectElement, ProjectAccesses access)
		{
			if (projectElement == null)
			{
				// A null element counts as accessible here; CanRun has already excluded null roots
				// before calling.
				return true;
			}

			return projectElement.State != ProjectElementState.Plan && projectElement.HasAccess(access);
		}
	}
}
