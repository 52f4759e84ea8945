/*
 * Predicts a start and end date for every element of a project as seen at a given current time. It
 * converts the project into an optimization model without resources and pins works that have
 * actual dates. It then moves works along their links: forward from the current time, backward
 * from end-type links, and forward again, each time in topological order. Folder works are handled
 * apart: their children's new times go into a snapshot, and each folder is then bounded by its
 * nearest non-folder ancestor. If any link graph has a cycle, the result is an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization;
using SelroLia.DOCs.Model.Optimization.Common;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.Links;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.Manager;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy;
using SelroLia.DOCs.Model.Optimization.Statistic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.RolesUsers;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.CriticalPath
{
	public static class PredictedPositionsCalculator
	{
		/// <summary>
		/// Works are matched to elements by Guid, and the returned dictionary holds only works that
		/// have such an element. Whenever the code needs a duration, it uses the element's
		/// remaining fraction, 1 - Progress. For example, an element at 40% progress is given 0.6
		/// of its work time, counted from the chosen start.
		/// </summary>
		public static Dictionary<ProjectElement, (DateTime start, DateTime end)> CalcPrediction(SelroLia.DOCs.References.ProjectManagement.Project project, DateTime currentTime)
		{
			var planInDay = project.PlanInDays.Value;
			var planStepUnit = project.PlanStepUnit;
			var om = new OptimizationModelConverter(project.AsEnumerable()) { NotRemoveControlPoints = true, SetWorkEnd = true, WithoutResources = true, ConvertLinkDelaysFromSteps = true };
			om.PrepareModel();

			var total = om.OptimizationModel;
			var statisticCalculator = new PreparationStatisticCalculator();
			LinksProcessor.ReplaceLinksDelayRange(total, new List<Work>(), statisticCalculator);
			// The project itself is added so that a work standing for the project also finds its
			// element. Elements are de-duplicated by Id before being keyed by Guid.
			var taskDict = project.Children.RecursiveLoad().OfType<ProjectElement>().Concat(project).Distinct(x => x.SystemFields.Id).ToDictionary(x => x.SystemFields.Guid);

			// Runs before the snapshot below, so the snapshot already holds the actual dates and
			// their fix flags.
			FixByActual(currentTime, total, taskDict, planInDay, planStepUnit);

			// Snapshot taken before folder processing and the passes. It later gets the recomputed
			// child times and the folder bounds, and it is what the method returns.
			var sourceTotal = total.Clone();

			var folderHierarchy = WorkFolderHierarchyProcessor.ProcessFolderHierarchy(total, total.AllWorks, new DecisionSearchUserParameters(0, 0, 0, 0, 0, 0), statisticCalculator);
			var allWorks = folderHierarchy.allWorks;
			var hierarchyWorks = allWorks.Where(x => x.IsFolder).ToList();

			// Must run before the first left pass, which skips start-fixed works. This keeps the
			// predecessors of already-started works where they are.
			FixLinkedMasters(allWorks, currentTime);

			// The right pass pulls ends back and may fix starts. The second left pass then pushes
			// successors forward again from those corrected positions.
			if (!PassFromLeft(total, currentTime, taskDict, planInDay, planStepUnit))
				return new Dictionary<ProjectElement, (DateTime start, DateTime end)>();

			if (!PassFromRight(total, taskDict, planInDay, planStepUnit))
				return new Dictionary<ProjectElement, (DateTime start, DateTime end)>();

			if (!PassFromLeft(total, currentTime, taskDict, planInDay, planStepUnit))
				return new Dictionary<ProjectElement, (DateTime start, DateTime end)>();

			// Second copy of the snapshot from which folder works and all their links are removed.
			// Only non-folder works are left in it to act as ancestors and carry times.
			var hTotal = sourceTotal.Clone();

			hierarchyWorks.Select(x => hTotal.GuidToWorkMap.GetDictValueOrDefault(x.Guid, null)).SkipNulls().ForEach(x =>
			{
				x.Project?.Works.Remove(x);
				x.Get().Links().ToArray().ForEach(y => y.RemoveFromWorks());
			});
			hTotal.Refresh();
			// Copies the times from the passes into both copies and clears every fix flag. Works
			// that are missing from either copy are skipped.
			foreach (var work in hTotal.AllWorks)
			{
				var sourceWork = sourceTotal.GuidToWorkMap.GetDictValueOrDefault(work.Guid, null);
				if (sourceWork == null)
					continue;

				work.IsStartFixed = work.IsEndFixed = false;
				sourceWork.IsStartFixed = sourceWork.IsEndFixed = false;

				var newWork = total.GuidToWorkMap.GetDictValueOrDefault(work.Guid, null);
				if (newWork != null)
				{
					work.StartTime = newWork.StartTime;
					work.EndTime = newWork.EndTime;

					sourceWork.StartTime = newWork.StartTime;
					sourceWork.EndTime = newWork.EndTime;
				}
			}

			// Folder works in the snapshot still hold their pre-pass times. Each one climbs the
			// hierarchy links until it meets an ancestor that exists in the folder-free copy, or
			// runs out of ancestors.
			foreach (var work in hierarchyWorks.Select(x => sourceTotal.GuidToWorkMap.GetDictValueOrDefault(x.Guid, null)).SkipNulls())
			{
				var current = work;
				Work parent = null;
				while (parent == null)
				{
					current = current.Get().Parent().Hierarchy().LinkedWorks().FirstOrDefault();
					if (current == null)
						break;
					parent = hTotal.GuidToWorkMap.GetDictValueOrDefault(current.Guid, null);
				}

				// Start is the latest of the current time, the folder's own start and the
				// ancestor's start. End is never earlier than start before the element's duration
				// is applied.
				var start = currentTime;
				if (work.StartTime > start)
				{
					start = work.StartTime;
				}

				if (parent != null)
				{
					if (parent.StartTime > start)
					{
						start = parent.StartTime;
					}
				}

				var end = work.EndTime;
				if (start > end)
				{
					end = start;
				}

				if (taskDict.TryGetValue(work.Guid, out var task))
				{
					end = WorkTimeCalculator.CalculateEndDate(start, 1 - task.Progress.Value, task);
				}

				// The ancestor's end caps the end, even when this makes the end earlier than the
				// start computed above.
				if (parent != null && parent.EndTime < end)
				{
					end = parent.EndTime;
				}

				work.StartTime = start;
				work.EndTime = end;
			}

			return sourceTotal.AllWorks.Select(x => (work: x, element: taskDict.GetDictValueOrDefault(x.Guid, null))).Where(x => x.element != null).ToDictionary(x => x.element, x => (x.work.StartTime, x.work.EndTime));
		}

		/// <summary>
		/// A fixed work that has already started, with start before currentTime, fixes both ends of
		/// every not-yet-fixed work reached by repeatedly following its parent links. The set of
		/// fixed works is gathered first, so works fixed inside the loop do not start chains of
		/// their own.
		/// </summary>
		private static void FixLinkedMasters(List<Work> allWorks, DateTime currentTime)
		{
			var fixedWorks = allWorks.Where(x => x.IsStartFixed || x.IsEndFixed).ToHashSet();
			foreach (var fixedWork in fixedWorks)
			{
				if (fixedWork.StartTime >= currentTime)
					continue;

				fixedWork.FlattenManyUnique(x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid).Except(fixedWorks).ForEach(x => x.IsStartFixed = x.IsEndFixed = true);
			}
		}

		/// <summary>
		/// Backward pass over StartToEnd and EndToEnd links only. Its node set holds just the works
		/// touched by those links, ordered master before slave. It returns false when that subgraph
		/// has no topological order.
		/// </summary>
		private static bool PassFromRight(TotalInfo total, Dictionary<Guid, ProjectElement> taskDict, bool planInDay, Unit planStepUnit)
		{
			var borderedLinks = total.WorkLinks.Select(GetFromRightEdge).Where(x => x.works != null).ToArray();

			var topologicalSort = GraphAlgorithms.TopologicalSort(borderedLinks.Select(x => x.works).Concat(borderedLinks.Select(x => x.work)).Distinct(x => x.Guid).ToArray(), borderedLinks);
			if (topologicalSort == null)
				return false;

			// Resets the flags to what the actual dates alone justify. This drops fixes added by
			// FixLinkedMasters or GetNextElementIndex. Works without an element keep their flags.
			void TryUnfix(Work work, ProjectElement element)
			{
				if (element == null)
					return;
				work.IsEndFixed = element.ActualEndDate.IsEmpty == false;
				work.IsStartFixed = element.ActualStartDate.IsEmpty == false;
			}

			// Latest border that EndToStart and StartToStart predecessors put on this work's
			// start, using master end or master start. Link delays are ignored here, and null
			// means there are no such links.
			DateTime? CalcLeftStartLimit(Work work)
			{
				DateTime? date = null;
				foreach (var link in work.Get().Parent().Flat().Where(x => x.LinkType == WorkLinkType.EndToStart || x.LinkType == WorkLinkType.StartToStart).Links())
				{
					var finish = link.LinkType switch
					{
						WorkLinkType.EndToStart => link.MasterWork.EndTime,
						WorkLinkType.StartToStart => link.MasterWork.StartTime,
						_ => throw new ArgumentOutOfRangeException()
					};

					if (date != null && finish <= date)
						continue;
					date = finish;
				}

				return date;
			}

			(Work works, Work work) GetFromRightEdge(WorkLink link) => link.LinkType switch
			{
				WorkLinkType.StartToStart or WorkLinkType.EndToStart => (null, null),
				WorkLinkType.StartToEnd or WorkLinkType.EndToEnd => (link.MasterWork, link.SlaveWork),
				WorkLinkType.ParentToChild => throw new ArgumentOutOfRangeException(),
				_ => throw new ArgumentOutOfRangeException()
			};

			IEnumerable<WorkLink> GetIncoming(Work work)
			{
				return work.Get().Parent().Flat().Where(x => x.LinkType is WorkLinkType.StartToEnd or WorkLinkType.EndToEnd).Links();
			}

			// A work is processed only after its end-type masters, so each master's border is
			// already final when it is read.
			foreach (var work in topologicalSort)
			{
				var finish = work.EndTime;
				var element = taskDict.GetDictValueOrDefault(work.Guid, null);

				// End-fixed works are never moved here; only their flags are reset.
				if (work.IsEndFixed)
				{
					TryUnfix(work, element);
					continue;
				}

				if (element != null)
				{
					// Moves the current end back to the end of the previous working period in the
					// element's calendar before it is compared with the borders.
					finish = element.WorkTimeManager.GetPreviousWorkTimeEnd(finish);
				}

				var changed = false;

				foreach (var link in GetIncoming(work))
				{
					var master = GetFromRightEdge(link).works;
					if (master == null)
						continue;

					var actualMasterBorder = link.LinkType switch
					{
						WorkLinkType.StartToEnd => master.StartTime,
						WorkLinkType.EndToEnd => master.EndTime,
						_ => throw new ArgumentOutOfRangeException()
					};

					// The delay is subtracted because the border limits this work's end from the
					// right. In day planning the delay is rounded up to whole plan steps, and
					// StartToEnd borders lose one more second.
					if (link.MinDelay != null)
					{
						var delay = link.MinDelay.Value;
						if (planInDay)
						{
							delay = PlanInStepWorktimeCalculator.FromSteps((int) Math.Ceiling(PlanInStepWorktimeCalculator.ToSteps(delay, planStepUnit)), planStepUnit);

							if (link.LinkType == WorkLinkType.StartToEnd)
							{
								actualMasterBorder = actualMasterBorder.AddSeconds(-1);
							}
						}

						actualMasterBorder -= delay;
					}

					// Keeps the earliest border over all incoming links; changed marks that at
					// least one border moved the end.
					if (finish > actualMasterBorder)
					{
						finish = actualMasterBorder;
						changed = true;
					}
				}

				if (changed)
				{
					var start = finish;
					if (element != null)
					{
						// Working back then forward snaps both dates to the element's calendar
						// while keeping the remaining duration.
						start = WorkTimeCalculator.CalculateStartDate(finish, 1 - element.Progress.Value, element);
						finish = WorkTimeCalculator.CalculateEndDate(start, 1 - element.Progress.Value, element);
					}

					if (planInDay)
					{
						start = PlanInStepWorktimeCalculator.Floor(start, planStepUnit);
						finish = PlanInStepWorktimeCalculator.Floor(finish, planStepUnit);
					}

					// The start stays put if it is already fixed, or if a start-type predecessor
					// requires a later start than the one computed. In that case the end is kept
					// at or after the existing start.
					var fix = work.IsStartFixed;
					var leftStartLimit = CalcLeftStartLimit(work);
					var needFixStart = leftStartLimit != null && leftStartLimit > start;
					if ((fix || needFixStart) && finish < work.StartTime)
						finish = work.StartTime;

					if (!(fix || needFixStart))
						work.StartTime = start;
					work.EndTime = finish;


					// Fixing both ends makes the next left pass skip this work, so the start kept
					// here is not moved again.
					if (needFixStart)
					{
						work.IsEndFixed = true;
						work.IsStartFixed = true;
					}
					else
					{
						TryUnfix(work, element);
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Forward pass over all works. Start-type links order master before slave, and end-type
		/// links order slave before master. It returns false when there is no topological order.
		/// </summary>
		private static bool PassFromLeft(TotalInfo total, DateTime currentTime, Dictionary<Guid, ProjectElement> taskDict, bool planInDay, Unit planStepUnit)
		{
			(Work first, Work second) GetFromLeftEdge(WorkLink link) => link.LinkType switch
			{
				WorkLinkType.StartToStart or WorkLinkType.EndToStart => (link.MasterWork, link.SlaveWork),
				WorkLinkType.StartToEnd or WorkLinkType.EndToEnd => (link.SlaveWork, link.MasterWork),
				WorkLinkType.ParentToChild => throw new ArgumentOutOfRangeException(),
				_ => throw new ArgumentOutOfRangeException()
			};

			// For end-type links the roles are swapped: GetFromLeftEdge's first item is the link's
			// slave, and its end bounds this work's start.
			IEnumerable<WorkLink> GetIncoming(Work work)
			{
				return work.Get().Parent().Flat().Where(x => x.LinkType is WorkLinkType.EndToStart or WorkLinkType.StartToStart).Links().Concat(work.Get().Child().Flat().Where(x => x.LinkType is WorkLinkType.EndToEnd or WorkLinkType.StartToEnd).Links());
			}

			var topologicalSort = GraphAlgorithms.TopologicalSort(total.AllWorks, total.WorkLinks.Select(GetFromLeftEdge));
			if (topologicalSort == null)
				return false;

			// Works pinned at an actual start in the past but with an open end get an end
			// recomputed from the current time and the remaining fraction.
			foreach (var work in topologicalSort)
			{
				if (!work.IsStartFixed || work.IsEndFixed || work.StartTime >= currentTime)
					continue;

				var element = taskDict.GetDictValueOrDefault(work.Guid, null);
				if (element != null)
				{
					work.EndTime = WorkTimeCalculator.CalculateEndDate(currentTime, 1 - element.Progress.Value, element);
				}
			}

			for (var i = 0; i < topologicalSort.Count; i++)
			{
				var work = topologicalSort[i];
				var changed = false;
				var start = currentTime;
				// Start-fixed works keep both dates. Every other work starts no earlier than the
				// current time, moved to the next working time of its element.
				if (!work.IsStartFixed)
				{
					var element = taskDict.GetDictValueOrDefault(work.Guid, null);
					if (element != null)
					{
						start = element.WorkTimeManager.GetNextWorkTime(start);
					}

					// True exactly when the work has no element. It decides below whether the
					// extra plan step is added to the end.
					var hasNoLink = element == null;

					foreach (var link in GetIncoming(work))
					{
						var master = GetFromLeftEdge(link).first;
						// Start-type links give a start border directly. For EndToEnd the border
						// is an end time, which is converted below into the latest matching start.
						var actualMasterBorder = link.LinkType switch
						{
							WorkLinkType.StartToStart => master.StartTime,
							WorkLinkType.EndToStart or WorkLinkType.StartToEnd or WorkLinkType.EndToEnd => master.EndTime,
							_ => throw new ArgumentOutOfRangeException()
						};

						if (link.MinDelay != null)
						{
							var delay = link.MinDelay.Value;
							if (planInDay)
							{
								delay = PlanInStepWorktimeCalculator.FromSteps((int) Math.Ceiling(PlanInStepWorktimeCalculator.ToSteps(delay, planStepUnit)), planStepUnit);

								if (link.LinkType is WorkLinkType.EndToStart or WorkLinkType.StartToEnd)
									actualMasterBorder = actualMasterBorder.AddSeconds(-1);
							}

							actualMasterBorder += delay;
						}

						if (link.LinkType == WorkLinkType.EndToEnd)
						{
							actualMasterBorder = element == null ? work.GetStartTime(actualMasterBorder, WorkTimeRoundMode.Future) ?? actualMasterBorder : WorkTimeCalculator.CalculateStartDate(actualMasterBorder, 1 - element.Progress.Value, element);
						}

						if (start < actualMasterBorder)
						{
							start = actualMasterBorder;
						}

						// Set for any incoming link, even one whose border did not move the start.
						// The planned StartDate is used only for works with no incoming links.
						changed = true;
					}

					if (!changed && element != null && element.StartDate.Value > start)
					{
						start = element.StartDate.Value;
					}

					// In day planning both dates are floored to plan steps, and works with an
					// element get one step more on the end.
					var finish = element == null ? work.GetEndTime(start, WorkTimeRoundMode.Past) ?? start : WorkTimeCalculator.CalculateEndDate(start, 1 - element.Progress.Value, element);

					if (planInDay)
					{
						start = PlanInStepWorktimeCalculator.Floor(start, planStepUnit);
						finish = PlanInStepWorktimeCalculator.Floor(finish, planStepUnit);

						if (!hasNoLink)
						{
							finish += PlanInStepWorktimeCalculator.FromSteps(1, planStepUnit);
						}
					}

					// An end-fixed work keeps its end, and its start is pulled back so it does not
					// pass that end.
					if (work.IsEndFixed && start > work.EndTime)
						start = work.EndTime;


					work.StartTime = start;
					if (!work.IsEndFixed)
						work.EndTime = finish;

					// May move the loop back to an earlier work. The loop's increment then resumes
					// exactly at the returned index plus one.
					i = GetNextElementIndex(total, work, taskDict, topologicalSort, i);
				}
			}

			return true;
		}

		/// <summary>
		/// Checks links that leave the work just placed, have no minimum delay and point to a fixed
		/// slave. The first such link the placement breaks triggers a rewind. For example, under
		/// EndToStart a work ending after the slave's start breaks the link.
		/// </summary>
		private static int GetNextElementIndex(TotalInfo total, Work work, Dictionary<Guid, ProjectElement> taskDict, List<Work> sorted, int currentIndex)
		{
			var outgoing = work.Get().Child().Flat().Links().Where(x => x.MinDelay == null && (x.SlaveWork.IsStartFixed || x.SlaveWork.IsEndFixed));
			if (outgoing.IsNullOrEmpty())
				return currentIndex;

			var hierarchyWorks = total.AllWorks.Where(x => x.IsStartFixed || x.IsEndFixed).ToHashSet();
			foreach (var link in outgoing)
			{
				var linkType = link.LinkType;
				var slaveWork = link.SlaveWork;

				var slave = linkType switch
				{
					WorkLinkType.StartToStart => work.StartTime > slaveWork.StartTime,
					WorkLinkType.EndToStart => work.EndTime > slaveWork.StartTime,
					WorkLinkType.StartToEnd => work.StartTime < slaveWork.EndTime,
					WorkLinkType.EndToEnd => work.EndTime < slaveWork.EndTime,
					_ => throw new ArgumentOutOfRangeException(nameof(linkType))
				};

				if (slave)
				{
					// Takes the last not-fixed work on the slave's parent-link chains. It resets
					// that work to its element's planned dates, fixes it, and returns its index
					// minus one so the forward loop revisits it next.
					var lastHierarchy = slaveWork.FlattenManyUnique(x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid).Except(hierarchyWorks).LastOrDefault();
					if (lastHierarchy != null)
					{
						var element = taskDict.GetDictValueOrDefault(lastHierarchy.Guid, null);
						if (element != null)
						{
							lastHierarchy.StartTime = element.StartDate.Value;
							lastHierarchy.EndTime = element.EndDate.Value;
							lastHierarchy.IsStartFixed = lastHierarchy.IsEndFixed = true;
							return sorted.IndexOf(lastHierarchy) - 1;
						}
					}
				}
			}

			return currentIndex;
		}

		/// <summary>
		/// Pins works whose elements have actual dates. Elements with no actual dates at all are
		/// skipped.
		/// </summary>
		private static void FixByActual(DateTime currentTime, TotalInfo total, Dictionary<Guid, ProjectElement> taskDict, bool planInDay, Unit planStepUnit)
		{
			foreach (var work in total.AllWorks)
			{
				var task = taskDict.GetDictValueOrDefault(work.Guid, null);
				if (task == null)
					continue;

				if (task.ActualStartDate.IsEmpty && task.ActualEndDate.IsEmpty)
					continue;

				if (task.ActualEndDate.IsEmpty == true)
				{
					// Only the actual start is known. The end is predicted from the later of the
					// actual start and the current time, and it is never before the current time.
					var calculateEndDate = WorkTimeCalculator.CalculateEndDate(task.ActualStartDate.Value > currentTime ? task.ActualStartDate.Value : currentTime, 1 - task.Progress.Value, task);
					if (calculateEndDate < currentTime)
					{
						calculateEndDate = currentTime;
					}

					work.IsStartFixed = true;
					work.StartTime = task.ActualStartDate.Value;
					
					// An existing fixed end is kept unless it lies before the new start. Control
					// points take a zero length.
					if (!work.IsEndFixed || work.StartTime > work.EndTime)
						work.EndTime = task.Class.IsControlPoint ? work.StartTime : calculateEndDate;

					if (planInDay)
					{
						// In day planning the start is floored and the end ceiled to plan steps,
						// so the pinned span covers whole steps.
						var endEnd = PlanInStepWorktimeCalculator.Ceiling(work.EndTime, planStepUnit);
						work.StartTime = PlanInStepWorktimeCalculator.Floor(work.StartTime, planStepUnit);
						work.EndTime = endEnd;
					}

					continue;
				}

				// Both actual dates are known, so both ends are fixed. A control point takes its
				// actual start as its end too.
				work.StartTime = task.ActualStartDate.Value;
				work.EndTime = task.Class.IsControlPoint ? task.ActualStartDate.Value : task.ActualEndDate.Value;
				
				if (planInDay)
				{
					var endEnd = PlanInStepWorktimeCalculator.Ceiling(work.EndTime, planStepUnit);
					work.StartTime = PlanInStepWorktimeCalculator.Floor(work.StartTime, planStepUnit);
					work.EndTime = endEnd;
				}
				
				work.IsStartFixed = work.IsEndFixed = true;
			}
		}
	}
}
