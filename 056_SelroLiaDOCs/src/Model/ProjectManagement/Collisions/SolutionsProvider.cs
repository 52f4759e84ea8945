/*
 * Offers fixes for scheduling and resource-usage collisions. The constructor fills a catalog,
 * once, that maps each SolutionType to a Solution record: an id, a caption, a text that may carry
 * tokens such as {Master}, {Slave}, {MainRu} or {AdditionalRu}, and a Solver delegate.
 * GetSolutions returns the catalog entries a collision asks for, but only with the EditProjects
 * license. Each solver checks or casts the collision to a concrete type and then edits tasks,
 * dependencies or resource usages. Resource solvers usually re-fetch the current usage through
 * GetActualResourceUsed and end with UpdateCollisions on the resource manager. The two static
 * flags are shared by every instance and are cleared only by ResetYesForAll.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.CommodityMaterialUnits;
using SelroLia.DOCs.References.OptionsUnits;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources.ProjectManagement;
using StringsTexts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	public class SolutionsProvider
	{
		/// <summary>
		/// Used only for the license check in GetSolutions.
		/// </summary>
		private readonly ServerConnection _connection;
		/// <summary>
		/// Shared across all instances. MoveRUToProjectStart's Proceed callback sets it by ref
		/// through AskQuestionWithYesForAll, so one "yes for all" answer skips the question for
		/// every later collision until ResetYesForAll clears it.
		/// </summary>
		private static bool _yesForAll;
		/// <summary>
		/// Chooses between the yes-for-all question and a plain single prompt in Proceed.
		/// </summary>
		private static bool _manyCollisions; //разрешение на множественную обработку
		/// <summary>
		/// Keyed by solution type. Register uses Add, so registering the same type twice throws
		/// ArgumentException while the constructor runs.
		/// </summary>
		private readonly Dictionary<SolutionType, Solution> _solutionsCatalog = new Dictionary<SolutionType, Solution>();

		public ISolutionUIProvider SolutionUiProvider { get; }

		/// <summary>
		/// The catalog is built eagerly here. Many solver lambdas capture this instance, so they
		/// use the SolutionUiProvider passed to this constructor.
		/// </summary>
		public SolutionsProvider(ServerConnection connection, ISolutionUIProvider solutionUIProvider)
		{
			_connection = connection;
			SolutionUiProvider = solutionUIProvider;
			CreateSolutionsCatalog();
		}

		#region Методы возвращения решения

		/// <summary>
		/// Call this before a new batch of collisions so a remembered "yes for all" from an earlier
		/// batch does not carry over. With the default false, Proceed asks a plain prompt for each
		/// collision instead of the yes-for-all question.
		/// </summary>
		public static void ResetYesForAll(bool manyCollisions = false)
		{
			_yesForAll = false;
			_manyCollisions = manyCollisions;
		}

		/// <summary>
		/// Returns nothing without the project management license (EditProjects). Solution types
		/// missing from the catalog are skipped.
		/// </summary>
		public IEnumerable<Solution> GetSolutions(Collision collision)
		{
			// The method is an iterator, so this null and license check runs when enumeration
			// starts, not when the method is called. A null collision or a missing license gives
			// an empty sequence.
			if (collision == null || !_connection.HasLicense(LicenseFunction.EditProjects))
				yield break;

			// Results keep the order of the collision's own list, not the order of the Id values.
			var solutionTypes = collision.GetSolutions();
			foreach (var solutionType in solutionTypes)
			{
				// TryGetValue leaves solution null for an unregistered type, and the next line
				// filters that out.
				_solutionsCatalog.TryGetValue(solutionType, out var solution);
				if (solution != null)
					yield return solution;
			}
		}

		#endregion

		#region Заполнение коллекции решений перекрытий

		/// <summary>
		/// Adds one entry and throws if the type is already registered.
		/// </summary>
		private void Register(SolutionType solutionType, Solution solution)
		{
			_solutionsCatalog.Add(solutionType, solution);
		}

		/// <summary>
		/// Each entry sets its Id explicitly, and the Ids do not follow registration order.
		/// IsOnlyOneCollision and WithoutPrompt are set per entry, and Caption and Text may differ
		/// for the same entry.
		/// </summary>
		private void CreateSolutionsCatalog()
		{
			// The as cast makes any other collision type a null argument, and
			// CopyLinkedParametersAction returns at once on null.
			Register(
				SolutionType.CopyLinkedParameters,
				new Solution
				{
					Id = 0x19,
					Caption = Texts.CopyLinkedParameters,
					Text = Texts.CopyLinkedParameters,
					Solver = c => CopyLinkedParametersAction(c as LinkParametersCollision)
				});
			// The direct cast throws InvalidCastException if the collision is not a
			// DependencyCollision.
			Register(
				SolutionType.DeleteDependency,
				new Solution
				{
					Id = 8,
					Caption = Texts.BreakDependency,
					Text = Texts.BreakLink,
					Solver = c => ((DependencyCollision) c).Dependency.Delete()
				});
			// The dialog is shown first and UpdateCollisions runs after it, so the collision list
			// is rebuilt from whatever the user changed. Any other collision type leaves manager
			// null and does nothing.
			Register(
				SolutionType.EditResourceInPropertyDialog,
				new Solution
				{
					Id = 1,
					Caption = Texts.EditResourceInPropertyDialog,
					IsOnlyOneCollision = true,
					WithoutPrompt = true,
					Text = Texts.EditInPropertyDialog,
					Solver = c =>
					{
						ResourcesManager manager = null;
						if (c is ResourceCollision collision)
						{
							SolutionUiProvider.ShowPropertyDialog(collision.ResourceUsed);
							manager = collision.ResourceManager;
						}
						else if (c is ResourcesCollectionCollision collision1)
						{
							// Only the first usage of the collection is opened. First throws if
							// ResourcesUsed is empty.
							SolutionUiProvider.ShowPropertyDialog(collision1.ResourcesUsed.First());
							manager = collision1.ResourceManager;
						}
						manager?.UpdateCollisions();
					}
				});
			// Opens the dialog for the collision's Master element.
			Register(
				SolutionType.EditTaskInPropertyDialog,
				new Solution
				{
					Id = 0,
					Caption = Texts.EditInPropertyDialog,
					IsOnlyOneCollision = true,
					WithoutPrompt = true,
					Text = Texts.EditInPropertyDialog,
					Solver = c => SolutionUiProvider.ShowPropertyDialog(c.Master)
				});
			// Deletes every child of Master.
			Register(
				SolutionType.RemoveMarkerChildren,
				new Solution
				{
					Id = 0x1d,
					Caption = Texts.RemoveMilestoneChildren,
					Text = Texts.RemoveAllChildren,
					Solver = c =>
					{
						var projectElement = c.Master;
						if (projectElement != null)
							foreach (var child in projectElement.Children.ToList())
								child.Delete();
					}
				});
			// ChooseAndSetLinkedObject throws NotSupportedException when Master is not a
			// ProjectElement.
			Register(
				SolutionType.SelectLinkedObject,
				new Solution
				{
					Id = 0x1a,
					Caption = Texts.SetLinkedObject,
					IsOnlyOneCollision = true,
					WithoutPrompt = true,
					Text = Texts.SetLinkedObject,
					Solver = t => ChooseAndSetLinkedObject(t.Master)
				});
			// Moves the Slave's end to the Master's end. Master and Slave are dereferenced without
			// a null check.
			Register(
				SolutionType.SetChildEndDate,
				new Solution
				{
					Id = 5,
					Caption = Texts.SetChildEndDate,
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c => c.Slave.SetEndAt(c.Master.EndDate)
				});
			// Sets the marker flag on every direct child that is a ProjectElement. Each child gets
			// its own Modify call.
			Register(
				SolutionType.SetChildrenAsMarkers,
				new Solution
				{
					Id = 0x1c,
					Caption = string.Format(Texts.SetChildrenFlag, Texts.Milestone),
					Text = string.Format(Texts.SetChildrenFlag, Texts.Milestone),
					Solver = c =>
					{
						var projectElement = c.Master;
						projectElement?.Children.OfType<ProjectElement>().ForEach(e => e.Modify(t => t.IsMarker.Value = true, true, false, false));
					}
				});
			// Moves the Slave's start to the Master's start.
			Register(
				SolutionType.SetChildStartDate,
				new Solution
				{
					Id = 3,
					Caption = Texts.SetChildStartDate,
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c => c.Slave.SetStartAt(c.Master.StartDate)
				});
			// The reverse of SetChildEndDate: the Master's end takes the Slave's end.
			Register(
				SolutionType.SetParentEndDate,
				new Solution
				{
					Id = 6,
					Caption = Texts.SetParentEndDate,
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Master}\""),
					Solver = c => c.Master.SetEndAt(c.Slave.EndDate)
				});
			// The reverse of SetChildStartDate: the Master's start takes the Slave's start.
			Register(
				SolutionType.SetParentStartDate,
				new Solution
				{
					Id = 4,
					Caption = Texts.SetParentStartDate,
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Master}\""),
					Solver = c => c.Master.SetStartAt(c.Slave.StartDate)
				});
			// Calls MoveToWorkTime on Master inside Modify. A null Master is skipped.
			Register(SolutionType.ShiftToWorkTime,
				new Solution
				{
					Id = 7,
					Caption = Texts.ShiftToWorkTimeCaption,
					Text = Texts.ShiftToWorkTimeCaption + " \"{Master}\"",
					Solver = c =>
					{
						var projectElement = c.Master;
						projectElement?.Modify(t => t.MoveToWorkTime(), true, false, false);
					}
				});
			// The flags (false, false) mean master end to slave end, which matches the
			// FinishToFinish caption. SetNearestSlaveTaskDate then chooses between the two
			// ShiftDate results.
			Register(
				SolutionType.SetNearestSlaveEndFromMasterEnd,
				new Solution
				{
					Id = 0x13,
					Caption = string.Concat(Texts.RecalcNearestSlaveTaskEndDate, " (\"",
						DependencyType.FinishToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c => SetNearestSlaveTaskDate(c, false, false)
				});
			// The one-argument ShiftDate is the value that GetNearestSlaveTaskDate treats as the
			// minimum. The matching Maximum entry below differs only by passing true.
			Register(
				SolutionType.SetMinimumSlaveEndFromMasterEnd,
				new Solution
				{
					Id = 20,
					Caption = string.Concat(Texts.RecalcMinimumSlaveTaskEndDate, " (\"",
						DependencyType.FinishToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c =>
						c.Slave.SetEndAt(((DependencyCollision) c).Dependency.ShiftDate(c.Master.EndDate))
				});
			// Same as the Minimum entry, but ShiftDate gets true as its second argument.
			Register(
				SolutionType.SetMaximumSlaveEndFromMasterEnd,
				new Solution
				{
					Id = 0x15,
					Caption = string.Concat(Texts.RecalcMaximumSlaveTaskEndDate, " (\"",
						DependencyType.FinishToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c => c.Slave.SetEndAt(((DependencyCollision)c).Dependency.ShiftDate(c.Master.EndDate, true))
				});
			// The flags (true, false) mean master start to slave end, which matches StartToFinish.
			Register(
				SolutionType.SetNearestSlaveEndFromMasterStart,
				new Solution
				{
					Id = 0x16,
					Caption = string.Concat(Texts.RecalcNearestSlaveTaskEndDate, " (\"",
						DependencyType.StartToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c => SetNearestSlaveTaskDate(c, true, false)
				});
			// StartToFinish minimum: the Slave's end takes the one-argument shift of the Master's
			// start.
			Register(
				SolutionType.SetMinimumSlaveEndFromMasterStart,
				new Solution
				{
					Id = 0x17,
					Caption = string.Concat(Texts.RecalcMinimumSlaveTaskEndDate, " (\"",
						DependencyType.StartToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c =>
						c.Slave.SetEndAt(((DependencyCollision) c).Dependency.ShiftDate(c.Master.StartDate))
				});
			// StartToFinish maximum: the same shift with true.
			Register(
				SolutionType.SetMaximumSlaveEndFromMasterStart,
				new Solution
				{
					Id = 0x18,
					Caption = string.Concat(Texts.RecalcMaximumSlaveTaskEndDate,
						" (\"", DependencyType.StartToFinish.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskEndDate, " \"{Slave}\""),
					Solver = c =>
						c.Slave.SetEndAt(((DependencyCollision) c).Dependency.ShiftDate(c.Master.StartDate, true))
				});
			// The flags (false, true) mean master end to slave start, which matches FinishToStart.
			Register(
				SolutionType.SetNearestSlaveStartFromMasterEnd,
				new Solution
				{
					Id = 13,
					Caption = string.Concat(Texts.RecalcNearestSlaveTaskStartDate, " (\"",
						DependencyType.FinishToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c => SetNearestSlaveTaskDate(c, false, true)
				});
			// FinishToStart minimum: the Slave's start takes the shifted Master end.
			Register(
				SolutionType.SetMinimumSlaveStartFromMasterEnd,
				new Solution
				{
					Id = 14,
					Caption = string.Concat(Texts.RecalcMinimumSlaveTaskStartDate, " (\"",
						DependencyType.FinishToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c => c.Slave.SetStartAt(((DependencyCollision)c).Dependency.ShiftDate(c.Master.EndDate))
				});
			// FinishToStart maximum: the same shift with true.
			Register(SolutionType.SetMaximumSlaveStartFromMasterEnd,
				new Solution
				{
					Id = 15,
					Caption = string.Concat(Texts.RecalcMaximumSlaveTaskStartDate, " (\"",
						DependencyType.FinishToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c => c.Slave.SetStartAt(((DependencyCollision)c).Dependency.ShiftDate(c.Master.EndDate, true))
				});
			// The flags (true, true) mean master start to slave start, which matches StartToStart.
			Register(
				SolutionType.SetNearestSlaveStartFromMasterStart,
				new Solution
				{
					Id = 0x10,
					Caption = string.Concat(Texts.RecalcNearestSlaveTaskStartDate, " (\"",
						DependencyType.StartToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c => SetNearestSlaveTaskDate(c, true, true)
				});
			// StartToStart minimum: the Slave's start takes the shifted Master start.
			Register(
				SolutionType.SetMinimumSlaveStartFromMasterStart,
				new Solution
				{
					Id = 0x11,
					Caption = string.Concat(Texts.RecalcMinimumSlaveTaskStartDate, " (\"",
						DependencyType.StartToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c =>
						c.Slave.SetStartAt(((DependencyCollision) c).Dependency.ShiftDate(c.Master.StartDate))
				});
			// StartToStart maximum: the same shift with true.
			Register(SolutionType.SetMaximumSlaveStartFromMasterStart,
				new Solution
				{
					Id = 0x12,
					Caption = string.Concat(Texts.RecalcMaximumSlaveTaskStartDate, " (\"",
						DependencyType.StartToStart.GetString(), "\")"),
					Text = string.Concat(Texts.RecalcTaskStartDate, " \"{Slave}\""),
					Solver = c =>
						c.Slave.SetStartAt(((DependencyCollision) c).Dependency.ShiftDate(c.Master.StartDate, true))
				});
			// Clears the marker flag on Master only; its children are left alone.
			Register(
				SolutionType.UncheckMarker,
				new Solution
				{
					Id = 0x1b,
					Caption = string.Format(Texts.RemoveFlag, Texts.Milestone),
					Text = string.Format(Texts.RemoveFlag, Texts.Milestone),
					Solver = c =>
					{
						var projectElement = c.Master;
						projectElement?.Modify(e => e.IsMarker.Value = false, true, false, false);
					}
				});
			// The dependency delay is recomputed from the two dates this dependency type joins.
			// For FinishToFinish that is the Master's end and the Slave's end.
			Register(
				SolutionType.UpdateDependencyFinishToFinish,
				new Solution
				{
					Id = 10,
					Caption = string.Concat(Texts.RecalcDependencyDelay, " \"",
						DependencyType.FinishToFinish.GetString(), "\""),
					Text = Texts.RecalcDelay,
					Solver = c =>
						UpdateDependencyDelay(c as DependencyCollision, c.Master.EndDate, c.Slave.EndDate)
				});
			// FinishToStart passes the Master's end and the Slave's start.
			Register(
				SolutionType.UpdateDependencyFinishToStart,
				new Solution
				{
					Id = 9,
					Caption = string.Concat(Texts.RecalcDependencyDelay, " \"",
						DependencyType.FinishToStart.GetString(), "\""),
					Text = Texts.RecalcDelay,
					Solver = c =>
						UpdateDependencyDelay(c as DependencyCollision, c.Master.EndDate, c.Slave.StartDate)
				});
			// StartToFinish passes the Master's start and the Slave's end.
			Register(
				SolutionType.UpdateDependencyStartToFinish,
				new Solution
				{
					Id = 0xc,
					Caption = string.Concat(Texts.RecalcDependencyDelay, " \"",
						DependencyType.StartToFinish.GetString(), "\""),
					Text = Texts.RecalcDelay,
					Solver = c =>
						UpdateDependencyDelay(c as DependencyCollision, c.Master.StartDate, c.Slave.EndDate)
				});
			// StartToStart passes the Master's start and the Slave's start.
			Register(
				SolutionType.UpdateDependencyStartToStart,
				new Solution
				{
					Id = 0xb,
					Caption = string.Concat(Texts.RecalcDependencyDelay, " \"",
						DependencyType.StartToStart.GetString(), "\""),
					Text = Texts.RecalcDelay,
					Solver = c =>
						UpdateDependencyDelay(c as DependencyCollision, c.Master.StartDate, c.Slave.StartDate)
				});
			// Applies the start and end dates carried by the ParentCollision to Master. Modify is
			// called here with its default arguments.
			Register(
				SolutionType.ExpandParentDate,
				new Solution
				{
					Id = 0x1e,
					Caption = Texts.ChangeParentDates,
					Text = Texts.ChangeParentDatesByChildren.Replace("{0}", "{Master}"),
					Solver = c =>
					{
						// Any other collision type has no dates to apply and is ignored.
						var collision = c as ParentCollision;
						if (collision == null)
							return;
						var projectElement = c.Master;
						projectElement?.Modify(e => e.SetDatesIfAllowedWithoutComply(collision.StartDate, collision.EndDate));
					}
				});
			// Recalculates non-expendable usages. The recalculation needs a loaded manager, but
			// UpdateCollisions runs in both cases.
			Register(
				SolutionType.RecalcResource,
				new Solution
				{
					Id = 0x1f,
					Caption = Texts.RecalcResourceUtilization,
					Text = Texts.RecalcResourceUtilization,
					Solver = c =>
					{
						ResourcesManager manager;
						List<NonExpendableResourcesUsedReferenceObject> ruCollection;
						if (c is ResourceCollision resourceCollision)
						{
							manager = resourceCollision.ResourceManager;
							ruCollection = new List<NonExpendableResourcesUsedReferenceObject>
							{
								resourceCollision.ResourceUsed as NonExpendableResourcesUsedReferenceObject
							};
						}
						else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							manager = resourcesCollectionCollision.ResourceManager;
							// OfType keeps only non-expendable usages, so other kinds in the
							// collection are skipped.
							ruCollection = resourcesCollectionCollision.ResourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().ToList();
						}
						else
						{
							return;
						}
						// данный функционал связан только с ненагружаемыми ресурсами
						if (manager.IsLoaded)
						{
							foreach (var ru in ruCollection)
								(GetActualResourceUsed(ru, manager) as NonExpendableResourcesUsedReferenceObject)?.Recalc();
						}

						manager.UpdateCollisions();
					}
				});
			// A single usage is moved to the project's actual or planned start, matching the
			// usage's own kind. A collection collision is handed to the manager, which calls
			// Proceed to decide.
			Register(
				SolutionType.MoveRUToProjectStart,
				new Solution
				{
					Id = 0x21,
					Caption = Texts.MoveRUToProjectStart,
					Text = Texts.MoveRUToProjectStart,
					Solver = c =>
					{
						if (c is ResourceCollision resourceCollision)
						{
							var ru = resourceCollision.ResourceUsed;
							var project = resourceCollision.Master;
							DateTime projectDate;
							// An actual usage uses the project's actual start and a planned usage
							// uses the planned start. A usage that is neither throws
							// NotSupportedException.
							if (ru.IsActual)
								projectDate = project.ActualStartDate.Value;
							else if (ru.IsPlanned)
								projectDate = project.StartDate.Value;
							else
								throw new NotSupportedException();
							var manager = resourceCollision.ResourceManager;
							// When the manager is loaded, the move is applied to its current copy
							// and not to the object the collision holds.
							if (manager.IsLoaded)
								ru = GetActualResourceUsed(ru, manager);
							ru.MoveStartToDate(projectDate);
							manager.UpdateCollisions();
						}
						else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var manager = resourcesCollectionCollision.ResourceManager;
							// In many-collision mode, once _yesForAll is true this returns true
							// without asking. Otherwise it asks a question whose answer can set
							// _yesForAll by ref. In single mode it always asks a plain prompt. The
							// two modes pass different option identifiers.
							bool Proceed()
							{
								return _manyCollisions? _yesForAll || SolutionUiProvider.AskQuestionWithYesForAll(
									Texts.ImpossibleToPutInIntervalReplaceWithOne, ref _yesForAll,
									showPromtOptions: true, optionIdentifier: "ReplaceWithOneRUForManyCollisions"): 
									SolutionUiProvider.AskQuestionWithPrompt(
										Texts.ImpossibleToPutInIntervalReplaceWithOne, showPromtOptions: true, optionIdentifier: "ReplaceWithOneRUForOneCollision");
							}
							manager.CorrectResourceUsingInProject(
								resourcesCollectionCollision.ResourceId, resourcesCollectionCollision.ProjectId, Proceed);
						}
					}
				});
			// Moves the project's actual start earlier to the earliest actual usage start.
			// Example: usages start on days 5 and 8 and the project starts on day 10, so the
			// project moves to day 5. If the project starts on day 4, nothing changes.
			Register(
				SolutionType.MoveProjectToRUActualStart,
				new Solution
				{
					Id = 0x22,
					Caption = Texts.MoveProjectToRUActualStart,
					Text = Texts.MoveProjectToRUActualStart,
					Solver = c =>
					{
						DateTime date;
						var project = c.Master;
						ResourcesManager manager;
						if (c is ResourceCollision resourceCollision)
						{
							var ru = resourceCollision.ResourceUsed;
							// A planned usage gives no actual date, so the solver returns without
							// changes.
							if (ru.IsActual)
								date = ru.StartDate.Value;
							else
								return;
							manager = resourceCollision.ResourceManager;
						}
						else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							// The Where is deferred and runs twice, once for Any and once for Min.
							var actualRus = resourcesCollectionCollision.ResourcesUsed.Where(ru => ru.IsActual);
							if (!actualRus.Any())
								return;
							date = actualRus.Select(ru => ru.StartDate.Value).Min();
							manager = resourcesCollectionCollision.ResourceManager;
						}
						else
						{
							return;
						}

						// The project is only ever moved earlier. When it already starts on or
						// before the date, UpdateCollisions is skipped too.
						if (project.ActualStartDate.Value <= date)
							return;
						// The date change is bracketed by BeginChanges(true) and EndChanges.
						project.BeginChanges(true);
						project.ActualStartDate.Value = date;
						project.EndChanges();
						manager.UpdateCollisions();
					}
				});
			// Gives each usage the project's planning space. The edits need a loaded manager, but
			// collisions are refreshed either way.
			Register(
				SolutionType.ChangeResourceUsedPlanningSpace,
				new Solution
				{
					Id = 0x23,
					Caption = Texts.ChangeRUPlanningSpace,
					Text = Texts.ChangeRUPlanningSpace,
					Solver = c =>
					{
						var project = c.Master;
						ResourcesManager manager;
						IEnumerable<ResourcesUsedReferenceObject> rus;
						if (c is ResourceCollision resourceCollision)
						{
							manager = resourceCollision.ResourceManager;
							// A single usage is wrapped in a one-item read-only list so the loop
							// below handles both collision kinds.
							rus = new List<ResourcesUsedReferenceObject>() { resourceCollision.ResourceUsed }.AsReadOnly();
						}
						else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							manager = resourcesCollectionCollision.ResourceManager;
							rus = resourcesCollectionCollision.ResourcesUsed;
						}
						else
						{
							return;
						}
						if (manager.IsLoaded)
							foreach (var ru in rus)
							{
								var actualRu = GetActualResourceUsed(ru, manager);
								actualRu.BeginChanges(false);
								actualRu.PlanningSpace.Value = project.GetPlanningSpace();
								actualRu.EndChanges();
							}
						manager.UpdateCollisions();
					}
				});
			// Links each usage to the group that GetActualGroup returns for the usage's own start
			// and end.
			Register(
				SolutionType.SetDefaultResourceGroup,
				new Solution
				{
					Id = 0x24,
					Caption = Texts.SetRUDefaultResourceGroup,
					Text = Texts.SetRUDefaultResourceGroup,
					Solver = c =>
					{
						ResourcesManager manager;
						IEnumerable<ResourcesUsedReferenceObject> ruCollection;
						if (c is ResourceCollision resourceCollision)
						{
							manager = resourceCollision.ResourceManager;
							ruCollection = new List<ResourcesUsedReferenceObject>
							{
								resourceCollision.ResourceUsed
							}.AsReadOnly();
						}
						else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							manager = resourcesCollectionCollision.ResourceManager;
							ruCollection = resourcesCollectionCollision.ResourcesUsed;
						}
						else
						{
							return;
						}
						// данный функционал связан только с ненагружаемыми ресурсами
						if (manager.IsLoaded)
						{
							// Recalculation stays locked while groups are reassigned. The finally
							// block releases the lock even if one usage fails.
							ResourcesUsedReference.LockRecalc();
							try
							{
								foreach (var ru in ruCollection)
									ActualizeResourceUsedAndSetGroup(ru, manager);
							}
							finally
							{
								ResourcesUsedReference.UnLockRecalc();
							}

							// After the lock is released, each non-expendable usage in the
							// collection is recalculated once.
							ruCollection.OfType<NonExpendableResourcesUsedReferenceObject>()
								.ForEach(r => r.Recalc(false, true));
						}
						manager.UpdateCollisions();
					}
				});
			// Only collection collisions are handled. A null choice from the user cancels before
			// anything changes.
			Register(
				SolutionType.SelectResourceGroup,
				new Solution
				{
					Id = 0x25,
					Caption = Texts.SelectGroup,
					IsOnlyOneCollision = true,
					Text = Texts.SelectGroup,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var manager = resourcesCollectionCollision.ResourceManager;
							var rus = resourcesCollectionCollision.ResourcesUsed;
							var resource = resourcesCollectionCollision.Resource;
							var selectedGroup = SolutionUiProvider.SelectResourceGroup(resource);
							if (selectedGroup == null)
								return;

							if (manager.IsLoaded)
								foreach (var ru in rus)
								{
									var actualRu = GetActualResourceUsed(ru, manager);
									// The group link is found by its relation key. A usage without
									// that link is skipped.
									var link = actualRu.Links.ToOne.FirstOrDefault(l =>
										(l.LinkGroup).Guid == ResourcesUsedReferenceObject.RelationKeys.ResourceGroupLink);
									if (link != null)
									{
										actualRu.BeginChanges(false);
										// The link is reloaded before the new group is set, inside
										// a BeginChanges(false) and EndChanges pair.
										link.Reload();
										link.SetLinkedObject(selectedGroup);
										actualRu.EndChanges();
									}
								}
							manager.UpdateCollisions();
						}
					}
				});
			// Sets the base unit of the resource's units on usages. For a collection, one base
			// unit from the collision's Resource is used for all usages, and only when the manager
			// is loaded.
			Register(
				SolutionType.SetBaseUnitForResourcesUsed,
				new Solution
				{
					Id = 0x27,
					Caption = Texts.SetBaseUnitForRU,
					Text = Texts.SetBaseUnitForRU,
					Solver = collision =>
					{
						ResourcesManager manager;
						if (collision is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							manager = resourcesCollectionCollision.ResourceManager;
							var rus = resourcesCollectionCollision.ResourcesUsed;
							var resource = resourcesCollectionCollision.Resource;
							if (manager.IsLoaded)
							{
								var baseUnit = (resource.UnitsLink as CommodityMaterialUnitsReferenceObject).GetBaseUnit();
								foreach (var ru in rus)
								{
									// The manager is attached before the edit so the usage is
									// changed in its context.
									ru.SetResourcesManager(manager);
									ru.BeginChanges();
									ru.UnitLink = baseUnit;
									ru.EndChanges();
								}
							}
						}
						else
						{
							// Any collision that is not a collection is treated as a
							// ResourceCollision. The resource is looked up from its usage, and
							// this path does not check IsLoaded.
							var resourceCollisionSource = collision as ResourceCollision;
							manager = resourceCollisionSource.ResourceManager;
							var ru = resourceCollisionSource.ResourceUsed;
							var resource = manager.GetResourceByRU(ru);
							var baseUnit = (resource.UnitsLink as CommodityMaterialUnitsReferenceObject).GetBaseUnit();

							//меняем единицу измерения у невыбранной ru
							ru.SetResourcesManager(manager);
							ru.BeginChanges();
							ru.UnitLink = baseUnit;
							ru.EndChanges();
						}
						manager.UpdateCollisions();
					}
				});
			// Navigates to the collision's Resource. Other collision types are ignored.
			Register(
				SolutionType.GoToResourceReferenceObject,
				new Solution
				{
					Id = 0x28,
					Caption = Texts.GoToResourceObject,
					IsOnlyOneCollision = true,
					Text = Texts.GoToResourceObject,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var resource = resourcesCollectionCollision.Resource;
							SolutionUiProvider.GoToReferenceObject(resource);
						}
					}
				});
			// Hands a list copy of the collection's usages to the manager's
			// DeclarifyResourceUsing.
			Register(
				SolutionType.DeclarifyResourceUsing,
				new Solution
				{
					Id = 0x29,
					Caption = Texts.DeclarifyResourceUsing,
					Text = Texts.DeclarifyResourceUsing,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var ruCollection = resourcesCollectionCollision.ResourcesUsed;
							var manager = resourcesCollectionCollision.ResourceManager;
							manager.DeclarifyResourceUsing(ruCollection.ToList());
						}
					}
				});
			// Lets the user move all usages to another resource from the same group. The resource
			// and the group are taken from the first usage, and either one being null ends the
			// solver.
			Register(
				SolutionType.SelectOtherResourceFromSameGroup,
				new Solution
				{
					Id = 0x2a,
					Caption = Texts.SelectOtherResourceFromSameGroup,
					IsOnlyOneCollision = true,
					Text = Texts.SelectOtherResourceFromSameGroup,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var manager = resourcesCollectionCollision.ResourceManager;
							var resource = manager.GetResourceByRU(resourcesCollectionCollision.ResourcesUsed.First());
							var group = manager.GetGroupByRU(resourcesCollectionCollision.ResourcesUsed.First());
							if (group == null || resource == null)
								return;

							// The window is the earliest start and the earliest end of the usages,
							// so both bounds are minimums. Example: usages spanning days 1 to 5
							// and 3 to 9 give the window 1 to 5.
							var minStart = resourcesCollectionCollision.ResourcesUsed
								.Select(ru => ru.StartDate.Value).Min();
							var minEnd = resourcesCollectionCollision.ResourcesUsed
								.Select(ru => ru.EndDate.Value).Min();

							//проверка интервала ресурсов из группы на пересечение с ресурсом
							var availableResources = group.Children.OfType<ProjectResourcesReferenceObject>()
								.Where(child => !manager.IsOutOfGroupTimeInclude(child, group, minStart, minEnd));
							if (!availableResources.Any())
							{
								SolutionUiProvider.ShowMessage(Texts.ResourcesMatchingTimeIncludeNotFound);
								return;
							}
								
							var selectedResource = SolutionUiProvider.SelectReferenceObject(availableResources) as ProjectResourcesReferenceObject;
							if (selectedResource == null)
								return;

							// Every usage gets both the chosen resource and the original group.
							// This solver does not call UpdateCollisions.
							foreach (var resourceUsed in resourcesCollectionCollision.ResourcesUsed)
							{
								resourceUsed.BeginChanges();
								resourceUsed.Resource = selectedResource;
								resourceUsed.ResourceGroupLink = group;
								resourceUsed.EndChanges();
							}
						}
					}
				});
			// Offers the resource's parent groups whose time-include covers the same minimum-based
			// window, then changes only the group link of each usage.
			Register(
				SolutionType.SelectResourceGroupMatchingTimeUsing,
				new Solution
				{
					Id = 0x26,
					Caption = Texts.SelectResourceGroupMatchingTimeUsing,
					IsOnlyOneCollision = true,
					Text = Texts.SelectResourceGroupMatchingTimeUsing,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var manager = resourcesCollectionCollision.ResourceManager;
							var resource = manager.GetResourceByRU(resourcesCollectionCollision.ResourcesUsed.First());
							var group = manager.GetGroupByRU(resourcesCollectionCollision.ResourcesUsed.First());
							if (group == null || resource == null)
								return;

							var minStart = resourcesCollectionCollision.ResourcesUsed
								.Select(ru => ru.StartDate.Value).Min();
							var minEnd = resourcesCollectionCollision.ResourcesUsed
								.Select(ru => ru.EndDate.Value).Min();

							//проверка интервала ресурсов из группы на пересечение с нужным нам ресурсом
							var availableGroups = resource.Parents.OfType<ProjectResourcesReferenceObject>()
								.Where(parent => !manager.IsOutOfGroupTimeInclude(resource, parent, minStart, minEnd));
							if (!availableGroups.Any())
							{
								SolutionUiProvider.ShowMessage(Texts.ResourceGroupMatchingTimeIncludeNotFound);
								return;
							}
							
							var selectedGroup = SolutionUiProvider.SelectReferenceObject(availableGroups);
							if (selectedGroup == null)
								return;

							foreach (var resourceUsed in resourcesCollectionCollision.ResourcesUsed)
							{
								resourceUsed.BeginChanges();
								resourceUsed.ResourceGroupLink = selectedGroup;
								resourceUsed.EndChanges();
							}
						}
					}
				});
			// Like DeclarifyResourceUsing, but calls the manager's splitting variant with a list
			// copy.
			Register(
				SolutionType.DeclarifyResourceUsingWithSpliting,
				new Solution
				{
					Id = 0x2b,
					Caption = Texts.DeclarifyResourceUsingWithSpliting,
					Text = Texts.DeclarifyResourceUsingWithSpliting,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var ruCollection = resourcesCollectionCollision.ResourcesUsed;
							var manager = resourcesCollectionCollision.ResourceManager;
							manager.DeclarifyResourceUsingWithSpliting(ruCollection.ToList());
						}
					}
				});
			// Passes a list copy of the usages to the manager's trimming method.
			Register(
				SolutionType.TrimResourceUsedByGroupTimeInclude,
				new Solution
				{
					Id = 0x2c,
					Caption = Texts.TrimResourceUsedByGroupTimeInclude,
					Text = Texts.TrimResourceUsedByGroupTimeInclude,
					Solver = c =>
					{
						if (c is ResourcesCollectionCollision resourcesCollectionCollision)
						{
							var manager = resourcesCollectionCollision.ResourceManager;
							manager.TrimResourceUsedByGroupTimeInclude(resourcesCollectionCollision.ResourcesUsed.ToList());
						}
					}
				});
			//конец блока ресурсов
			Register(
				SolutionType.RepairHierachy,
				new Solution
				{
					Id = 0x20,
					Caption = Texts.RepairHierachy,
					WithoutPrompt = true,
					Text = Texts.RepairHierachyBetween.Replace("{0}", "{Master}").Replace("{1}", "{Slave}"),
					Solver = c =>
					{
						// Only hierarchy collisions are repaired.
						if (!(c is HierarchyCollision))
							return;

						// The Slave is preferred and the Master is used only when the Slave is
						// null. Repair also needs the element's project.
						var projectElement = c.Slave ?? c.Master;
						if (projectElement == null || projectElement.Project == null)
							return;

						projectElement.Project.ProjectManager.DependencyService
							.RepairDependencies(new[] { projectElement }, true);
					}
				});
			// This entry and the next share the same delegate from LinkSyncCollisionSolver. Which
			// dates win depends on the collision's Master and Slave, not on the entry.
			Register(
				SolutionType.SetSubordinateDates,
				new Solution
				{
					Id = 0x2e,
					Caption = string.Concat(Texts.ChangeCurrentTaskDates, " ", Texts.bySupervisor),
					Text = string.Concat(Texts.ChangeCurrentTaskDates, " \"{Master}\" ", Texts.bySupervisor,
						" \"{Slave}\""),
					Solver = LinkSyncCollisionSolver()
				});
			Register(
				SolutionType.SetSupervisorDates,
				new Solution
				{
					Id = 0x2d,
					Caption = string.Concat(Texts.ChangeCurrentTaskDates, " ", Texts.bySubordinate),
					Text = string.Concat(Texts.ChangeCurrentTaskDates, " \"{Master}\" ", Texts.bySubordinate,
						" \"{Slave}\""),
					Solver = LinkSyncCollisionSolver()
				});
			// Navigates to the Slave. A collision without one does nothing.
			Register(SolutionType.GoToSlaveObject, new Solution
			{
				Id = 2,
				Caption = Texts.GoToTask,
				IsOnlyOneCollision = true,
				WithoutPrompt = true,
				Text = Texts.GoToTask + " \"{Slave}\"",
				Solver = c =>
				{
					var slave = c.Slave;
					if (slave != null)
						SolutionUiProvider.GoToProject(slave);
				}
			});
			// Ends each usage where the additional usage starts. Example: usages ending on days 9
			// and 12 with an additional usage starting on day 7 both end on day 7.
			Register(SolutionType.DisplaceRuEnd,
				new Solution
				{
					Id = 0x2f,
					Caption = Texts.MoveRuSolutionCaption,
					Text = Texts.MoveRuSolutionCaption.Replace("{0}", "{MainRu}"),
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;

						var additionalRu = GetActualResourceUsed(info.AdditionalResourceUsed, info.Manager);
						foreach (var resourceUsages in info.ResourcesUsed)
							GetActualResourceUsed(resourceUsages, info.Manager).MoveEndToDate(additionalRu.StartDate);

						info.Manager.UpdateCollisions();
						// Collisions are rebuilt first, then the manager reloads.
						info.Manager.Reload(true);
					}
				});
			// Moves the additional usage's start to the latest end among the usages. Example: ends
			// on days 4 and 7 move the start to day 7. The latest end is read from the collision's
			// objects, not from the current copies.
			Register(SolutionType.DisplaceRuStart,
				new Solution
				{
					Id = 0x30,
					Caption = Texts.MoveRuSolutionCaption,
					Text = Texts.MoveRuSolutionCaption.Replace("{0}", "{AdditionalRu}"),
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;

						var maxEndDate = info.ResourcesUsed.Max(x => x.EndDate.Value);
						GetActualResourceUsed(info.AdditionalResourceUsed, info.Manager).MoveStartToDate(maxEndDate);

						info.Manager.UpdateCollisions();
						info.Manager.Reload(true);
					}
				});
			// Renumbers the resource-usage indexes of the Master project. It needs both a Master
			// and a loaded manager.
			Register(SolutionType.CorrectOrderIndexes,
				new Solution
				{
					Id = 0x31,
					Caption = Texts.NumberOrderSolutionCaption,
					Text = Texts.NumberOrderSolutionCaption,
					Solver = c =>
					{
						var project = c.Master;
						if (project == null)
							return;
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;

						project.CorrectResourceUsagesIndexes();
						info.Manager.UpdateCollisions();
						info.Manager.Reload(true);
					}
				});
			// Splits a shared group usage so that each new group holds usages of one resource
			// family. If the group holds a single resource class, nothing changes. Old group-usage
			// objects are deleted only after every usage has been moved.
			Register(SolutionType.CutGroupUsedByIncludedTypes,
				new Solution
				{
					Id = 0x32,
					Caption = Texts.CutGroupUsedByIncludedTypesSolutionCaption,
					Text = Texts.CutGroupUsedByIncludedTypesSolutionCaption.Replace("{0}", "{MainRu}"),
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;
						// The first group-usage object among the collision's usages defines the
						// shared group id. Its project supplies every usage with that id.
						var sourceGroupUsed = info.ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().FirstOrDefault();
						if (sourceGroupUsed == null)
							return;
						var project = sourceGroupUsed.Project;
						if (project == null)
							return;

						var reference = sourceGroupUsed.Reference;
						var groupUsages = project.GetGroupUsedResourceUsages(sourceGroupUsed.GroupUsed.GetGuid());
						// Non-expendable usages with a resource are grouped by resource class, one
						// tuple per class.
						var typeUsages = groupUsages
							.OfType<NonExpendableResourcesUsedReferenceObject>()
							.Where(x => x.Resource != null)
							.GroupBy(x => x.Resource.Class)
							.Select(x => (Type: x.Key, ResourceUsages: x.ToArray()))
							.ToArray();
						if (typeUsages.Length <= 1)
							return;

						var newGroups = new List<GroupUsedResourcesUsedReferenceObject>();
						var oldGroups = groupUsages.OfType<GroupUsedResourcesUsedReferenceObject>().ToArray();
						// Counts the created copies. It only increases when a new group is needed,
						// so the names go "Copy", then "Copy 2", and so on.
						var copyNumber = 1;
						foreach (var (currentType, resourceUsages) in typeUsages)
						{
							var currentTypeBaseClass = GetFirstLevelClassObject(currentType);
							// Reuses a new group whose moved usages all share this class's
							// first-level family. Example: classes A and C with the same family
							// and B with another give two groups, A and C together and B alone.
							var targetGroup = newGroups.FirstOrDefault(x =>
								project.GetGroupUsedResourceUsages(x.GroupUsed.GetGuid())
									.OfType<NonExpendableResourcesUsedReferenceObject>()
									.All(y => CheckResourceTypes(y.Resource.Class, currentType, currentTypeBaseClass)));
							if (targetGroup == null)
							{
								// Every old group-usage object is copied under one fresh group id,
								// so a split group keeps the same set of group objects as the
								// original.
								var newGroupUsedGuid = Guid.NewGuid();
								var createdGroups = new List<GroupUsedResourcesUsedReferenceObject>();
								var suffix = copyNumber > 1 ? string.Format(" {0}", copyNumber) : string.Empty;
								var name = sourceGroupUsed.Name.Value + " " + StringsTexts.CopyText + suffix;
								foreach (var oldGroup in oldGroups)
								{
									var newGroup = CreateNewGroupUsedRu(reference, project, name, oldGroup, info.Manager, newGroupUsedGuid);
									createdGroups.Add(newGroup);
									info.Manager.AddRU(newGroup, false);
								}

								if (createdGroups.Any())
								{
									// The new group objects are committed together through the
									// reference.
									Reference.EndChanges(createdGroups);
									targetGroup = createdGroups.FirstOrDefault();
									newGroups.Add(targetGroup);
								}

								copyNumber++;
							}

							// Moves this class's usages into the target group by writing its id
							// through one save set.
							SetGroupUsedGuidWithSaveSet(resourceUsages, info.Manager, targetGroup.GroupUsed.GetGuid());
						}

						// Each old group object is removed from the manager before it is deleted.
						oldGroups.ForEach(x =>
						{
							info.Manager.DeleteRU(x.SystemFields.Id);
							x.Delete();
						});
						// Here the manager reloads before collisions are rebuilt.
						info.Manager.Reload(true);
						info.Manager.UpdateCollisions();
					}
				});
			// Deletes the usages of the least common resource family in the shared group.
			Register(SolutionType.RemoveLeastCommonIncludedTypeRu,
				new Solution
				{
					Id = 0x33,
					Caption = Texts.RemoveLeastCommonIncludedTypeRuSolutionCaption,
					Text = Texts.RemoveLeastCommonIncludedTypeRuSolutionCaption,
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;
						var sourceGroupUsed = info.ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().FirstOrDefault();
						if (sourceGroupUsed == null)
							return;
						var project = sourceGroupUsed.Project;
						if (project == null)
							return;

						var groupUsages = project.GetGroupUsedResourceUsages(sourceGroupUsed.GroupUsed.GetGuid())
							.OfType<NonExpendableResourcesUsedReferenceObject>()
							.Where(x => x.Resource != null)
							.GroupBy(x => (ClassObject)x.Resource.Class)
							.Select(x => (Type: x.Key, ResourceUsages: x.ToArray()))
							.ToArray();
						if (groupUsages.Length <= 1)
							return;

						var minGroupUsage =
							GetMinUsingResourceTypeResourcesUsed(groupUsages);

						// Distinct by Guid prevents deleting the same usage twice. ToArray fixes
						// the set before deletion starts.
						var ruUsages = minGroupUsage.SelectMany(x => x.ResourceUsages).Distinct(x => x.SystemFields.Guid);
						foreach (var ru in ruUsages.ToArray())
						{
							var actualRu = GetActualResourceUsed(ru, info.Manager);
							// A usage that cannot be deleted is left in place.
							if (actualRu.CanDelete)
							{
								info.Manager.DeleteRU(actualRu.SystemFields.Id);
								actualRu.Delete();
							}
						}

						info.Manager.Reload(true);
						info.Manager.UpdateCollisions();
					}
				});
			// Instead of deleting the least common family's usages, this takes them out of the
			// shared group id.
			Register(SolutionType.MoveToRootLeastCommonIncludedTypeRu,
				new Solution
				{
					Id = 0x34,
					Caption = Texts.MoveToRootLeastCommonIncludedTypeRuSolutionCaption,
					Text = Texts.MoveToRootLeastCommonIncludedTypeRuSolutionCaption,
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;
						var sourceGroupUsed = info.ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().FirstOrDefault();
						if (sourceGroupUsed == null)
							return;
						var project = sourceGroupUsed.Project;
						if (project == null)
							return;

						var groupUsages = project.GetGroupUsedResourceUsages(sourceGroupUsed.GroupUsed.GetGuid())
							.OfType<NonExpendableResourcesUsedReferenceObject>()
							.Where(x => x.Resource != null)
							.GroupBy(x => (ClassObject)x.Resource.Class)
							.Select(x => (Type: x.Key, ResourceUsages: x.ToArray()))
							.ToArray();
						if (groupUsages.Length <= 1)
							return;

						var minGroupUsage = GetMinUsingResourceTypeResourcesUsed(groupUsages);

						var ruUsages = minGroupUsage.SelectMany(x => x.ResourceUsages)
							.Distinct(x => x.SystemFields.Guid)
							.ToArray();
						// No id is passed, so the parameter's default Guid is written to each
						// usage's GroupUsed field.
						SetGroupUsedGuidWithSaveSet(ruUsages, info.Manager);
						info.Manager.Reload(true);
						info.Manager.UpdateCollisions();
					}
				});
			// Takes every non-expendable member out of the shared group id and deletes the
			// group-usage objects themselves.
			Register(SolutionType.RemoveGroupUsed,
				new Solution
				{
					Id = 0x35,
					Caption = Texts.RemoveGroupUsedSolutionCaption,
					Text = Texts.RemoveGroupUsedSolutionCaption.Replace("{0}", "{MainRu}"),
					Solver = c =>
					{
						var info = GetResourceCollisionInfo(c);
						if (info == null || info.Manager == null || !info.Manager.IsLoaded)
							return;
						var sourceGroupUsed = info.ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().FirstOrDefault();
						if (sourceGroupUsed == null)
							return;
						var project = sourceGroupUsed.Project;
						if (project == null)
							return;

						var groupUsed = project.GetGroupUsedResourceUsages(sourceGroupUsed.GroupUsed.GetGuid());
						var notGroupUsages = groupUsed.OfType<NonExpendableResourcesUsedReferenceObject>()
							.ToArray();
						SetGroupUsedGuidWithSaveSet(notGroupUsages, info.Manager);
						groupUsed.OfType<GroupUsedResourcesUsedReferenceObject>()
							.ForEach(x =>
							{
								info.Manager.DeleteRU(x.SystemFields.Id);
								x.Delete();
							});

						info.Manager.Reload(true);
						info.Manager.UpdateCollisions();
					}
				});
		}

		#endregion

		#region Методы разрешений

		/// <summary>
		/// The flags pick the dates. masterStartDate chooses the Master's start or end as the
		/// source, and setStartDate chooses which Slave date is compared and then written. A
		/// collision that is not a DependencyCollision is ignored.
		/// </summary>
		private static void SetNearestSlaveTaskDate(Collision collision, bool masterStartDate, bool setStartDate)
		{
			if (!(collision is DependencyCollision))
				return;

			var dependency = ((DependencyCollision)collision).Dependency;

			var masterDate = masterStartDate
				? collision.Master.StartDate.Value
				: collision.Master.EndDate.Value;

			var slaveDate = setStartDate
				? collision.Slave.StartDate.Value
				: collision.Slave.EndDate.Value;

			var nearestDate = GetNearestSlaveTaskDate(dependency, masterDate, slaveDate);
			if (setStartDate)
				collision.Slave.SetStartAt(nearestDate);
			else
				collision.Slave.SetEndAt(nearestDate);
		}

		/// <summary>
		/// Returns the one-argument shift when the dependency has no usable delay range or the
		/// slave date falls before it. Otherwise it returns ShiftDate(masterDate, true). Example: a
		/// minimum of day 5 and a slave on day 3 give day 5.
		/// </summary>
		private static DateTime GetNearestSlaveTaskDate(IDependency dependency,
			DateTime masterDate, DateTime slaveDate)
		{
			var minimumDate = dependency.ShiftDate(masterDate);
			return !dependency.CanUseDelayRange || slaveDate < minimumDate
				? minimumDate
				: dependency.ShiftDate(masterDate, true);
		}

		#region nested group method
		/// <summary>
		/// Copies the source group's start, end, number and storage planning category into a new
		/// object, attaches the manager and sets the given group id. The caller commits it.
		/// </summary>
		private GroupUsedResourcesUsedReferenceObject CreateNewGroupUsedRu(ResourcesUsedReference resourcesUsedReference, ProjectElement projectElement, string name, GroupUsedResourcesUsedReferenceObject sourceGroupUsed, ResourcesManager resourcesManager, Guid newGroupUsedGuid)
		{
			var newGroupUsed = GroupUsedResourcesUsedReferenceObject.CreateNewResourcesUsedObject(resourcesUsedReference,
				projectElement, name, sourceGroupUsed.StartDate.GetDateTime(), sourceGroupUsed.EndDate.GetDateTime(), sourceGroupUsed.Number.GetDouble(), sourceGroupUsed.StoragePlanningCategory);
			newGroupUsed.SetResourcesManager(resourcesManager);
			newGroupUsed.SetGroupUsedGuid(newGroupUsedGuid);
			return newGroupUsed;
		}

		/// <summary>
		/// Walks up the class tree to the ancestor directly under the root. Example: for Root,
		/// Equipment, Crane, TowerCrane it returns Equipment, and Equipment itself also gives
		/// Equipment. A class without a Base gives null.
		/// </summary>
		private ClassObject GetFirstLevelClassObject(ClassObject currentClassObject)
		{
			var type = currentClassObject;
			if (type.Base == null)
				return null;

			while (type.Base != null)
			{
				if (type.Base.Base == null)
					break;
				type = type.Base;
			}

			return type;
		}

		/// <summary>
		/// Adds up usage counts per resource family and keeps the first class seen as the family
		/// key. It then returns the groups whose first usage's resource belongs to the family with
		/// the smallest count. Example: A has 3 and B has 2 in family E, and C has 4 in family F,
		/// so E totals 5 and only C's group is returned.
		/// </summary>
		private (ClassObject Type, NonExpendableResourcesUsedReferenceObject[] ResourceUsages)[]
			GetMinUsingResourceTypeResourcesUsed((ClassObject Type, NonExpendableResourcesUsedReferenceObject[]
				ResourceUsages)[] groupedResourcesUsed)
		{
			var resourceTypeFirstLevelCommonParentClassCounter = new Dictionary<ClassObject, int>();
			foreach (var (currentType, currentResourceUsages) in groupedResourcesUsed)
			{
				var currentUsagesCount = currentResourceUsages.Length;
				var currentTypeBaseClass = GetFirstLevelClassObject(currentType);
				var parentType = resourceTypeFirstLevelCommonParentClassCounter.FirstOrDefault(x =>
					CheckResourceTypes(x.Key, currentType, currentTypeBaseClass));
				// A default pair, with a null key, means no existing family matched, so this class
				// starts a new counter.
				if (parentType.Equals(default(KeyValuePair<ClassObject, int>)))
					resourceTypeFirstLevelCommonParentClassCounter[currentType] = currentUsagesCount;
				else
					resourceTypeFirstLevelCommonParentClassCounter[parentType.Key] += currentUsagesCount;
			}

			//поиск типа, который встречался реже
			var minItemClass = resourceTypeFirstLevelCommonParentClassCounter.MinItem(x => x.Value).Key;
			var minItemBaseClass = GetFirstLevelClassObject(minItemClass);
			return groupedResourcesUsed.Where(x =>
			{
				var resource = x.ResourceUsages.First().Resource;
				if (resource == null)
					return false;

				var resourceClass = GetFirstLevelClassObject(resource.Class);
				// If the rarest key has no first-level ancestor, every group whose first usage has
				// a resource matches.
				if (minItemBaseClass == null)
					return true;
				if (resourceClass == null)
					return false;
				return resourceClass.Guid == minItemBaseClass.Guid;
			}).ToArray();
		}

		/// <summary>
		/// A current type with no first-level ancestor matches everything. Otherwise the two
		/// first-level Guids must be equal. If resourceClass has no first-level ancestor, it
		/// matches when it is a base of currentType.
		/// </summary>
		private bool CheckResourceTypes(ClassObject resourceClass, ClassObject currentType, ClassObject currentTypeBaseClass)
		{
			var resourceClassTypeBaseClass = GetFirstLevelClassObject(resourceClass);
			if (currentTypeBaseClass == null)
				return true;
			return resourceClassTypeBaseClass != null
				? resourceClassTypeBaseClass.Guid == currentTypeBaseClass.Guid
				: resourceClass.IsBaseClassFor(currentType);
		}

		/// <summary>
		/// All edits share one save set from RunWithSaveSet. Each usage is first replaced by the
		/// manager's current copy.
		/// </summary>
		private void SetGroupUsedGuidWithSaveSet(NonExpendableResourcesUsedReferenceObject[] resourceUsages, ResourcesManager manager, Guid groupUsedGuid = default)
		{
			ReferenceObjectSaveSetExtensions.RunWithSaveSet(saveSet =>
				resourceUsages.ForEach(x =>
					GetActualResourceUsed(x, manager).Modify(ru => ru[ResourcesUsedReferenceObject.FieldKeys.GroupUsed].Value = groupUsedGuid, saveSet)));
		}

		#endregion

		/// <summary>
		/// Turns both resource collision kinds into one shape, wrapping a single usage in a
		/// one-item read-only list. Other collision types give null, and callers check for it.
		/// </summary>
		private ResourceCollisionInfo GetResourceCollisionInfo(Collision c)
		{
			ResourcesManager manager;
			ReadOnlyCollection<ResourcesUsedReferenceObject> resourceUsages;
			ResourcesUsedReferenceObject additionalResourceUsed;
			if (c is ResourceCollision resourceCollision)
			{
				manager = resourceCollision.ResourceManager;
				resourceUsages = new List<ResourcesUsedReferenceObject>() { resourceCollision.ResourceUsed }.AsReadOnly();
				additionalResourceUsed = resourceCollision.AdditionalResourceUsed;
			}
			else if (c is ResourcesCollectionCollision resourcesCollectionCollision)
			{
				manager = resourcesCollectionCollision.ResourceManager;
				resourceUsages = resourcesCollectionCollision.ResourcesUsed;
				additionalResourceUsed = resourcesCollectionCollision.AdditionalResourceUsed;
			}
			else
			{
				return null;
			}

			return new ResourceCollisionInfo(manager, resourceUsages, additionalResourceUsed);
		}

		/// <summary>
		/// Holds what a resource collision provides to the solvers that call
		/// GetResourceCollisionInfo.
		/// </summary>
		private class ResourceCollisionInfo
		{
			public ResourceCollisionInfo(ResourcesManager resourcesManager,
				ReadOnlyCollection<ResourcesUsedReferenceObject> resourcesUsed,
				ResourcesUsedReferenceObject additionalResourceUsed)
			{
				Manager = resourcesManager;
				ResourcesUsed = resourcesUsed;
				AdditionalResourceUsed = additionalResourceUsed;
			}

			public ResourcesManager Manager { get; }

			public ReadOnlyCollection<ResourcesUsedReferenceObject> ResourcesUsed { get; }
			public ResourcesUsedReferenceObject AdditionalResourceUsed { get; }
		}

		/// <summary>
		/// Prefers the manager's copy with the same Id. If that copy reports IsNotActual, it is
		/// read again from its reference by Id. The result is attached to the root manager either
		/// way.
		/// </summary>
		private ResourcesUsedReferenceObject GetActualResourceUsed(ResourcesUsedReferenceObject resourceUsed,
			ResourcesManager manager)
		{
			var result = resourceUsed;
			var actualRu = manager.GetRUById(result.SystemFields.Id);
			if (actualRu != null)
				result = actualRu;
			if (result.IsNotActual)
				result = result.Reference.Find(result.SystemFields.Id);

			result.SetResourcesManager(manager.GetRootManager());
			return result;
		}

		/// <summary>
		/// Uses the current copy of the usage, finds its resource and links the group that is valid
		/// for the usage's start and end. If the resource or the link is missing, nothing changes.
		/// </summary>
		private void ActualizeResourceUsedAndSetGroup(ResourcesUsedReferenceObject ru, ResourcesManager manager)
		{
			ru = GetActualResourceUsed(ru, manager);
			var resource = manager.GetResourceByRU(ru);
			if (resource == null)
				return;

			var actualGroup = (resource as NonExpendableResourcesReferenceObject)
				.GetActualGroup(ru.StartDate.Value, ru.EndDate.Value);
			var link = ru.Links.ToOne.FirstOrDefault(l =>
				(l.LinkGroup).Guid == ResourcesUsedReferenceObject.RelationKeys.ResourceGroupLink);
			if (link != null)
			{
				ru.BeginChanges(false);
				link.Reload();
				link.SetLinkedObject(actualGroup);
				ru.EndChanges();
			}
		}

		/// <summary>
		/// Each call returns a new delegate. Collisions that are not LinkSyncCollision, and
		/// collisions without a Master, are ignored. Otherwise the Master's dates are synchronized
		/// with the Slave inside Modify.
		/// </summary>
		private static Action<Collision> LinkSyncCollisionSolver()
		{
			return c =>
			{
				var collision = c as LinkSyncCollision;
				if (collision == null) return;
				var masterElement = collision.Master;
				if (masterElement == null) return;

				if (masterElement.Project?.ProjectManager != null)
				{
					masterElement.Modify(e => e.SynchronizeDates(collision.Slave));
				}
				else
				{
					masterElement.Modify(e => e.SynchronizeDates(collision.Slave));
				}
			};
		}

		/// <summary>
		/// A null collision is ignored, but a collision without a Master throws
		/// NotSupportedException. The copy needs the class check, edit rights and a linked object,
		/// and only the differences the collision records are copied.
		/// </summary>
		private static void CopyLinkedParametersAction(LinkParametersCollision collision)
		{
			if (collision == null)
				return;

			var projectElement = collision.Master;
			if (projectElement == null)
				throw new NotSupportedException();
			if (!projectElement.Class.IsDerivedFromDirectPeChild ||
				!projectElement.CanEdit || projectElement.LinkedObject == null)
				return;

			var linkedObject = projectElement.LinkedObject;

			projectElement.BeginChanges();
			AssociatedParametersCopier.CopyParameters(projectElement, linkedObject,
				collision.DifferenceInAssociatedParameters);
			projectElement.EndChanges();
		}

		/// <summary>
		/// Throws for non-ProjectElement tasks. It returns quietly when the element's class fails
		/// the check, when the element cannot be edited, or when the user cancels the selection.
		/// </summary>
		private void ChooseAndSetLinkedObject(ITask task)
		{
			if (!(task is ProjectElement projectElement))
				throw new NotSupportedException();

			if (!projectElement.Class.IsDerivedFromDirectPeChild ||
				!projectElement.CanEdit)
				return;

			var selectedObject = SolutionUiProvider.SelectLinkedObject(projectElement);
			if (selectedObject == null)
				return;

			projectElement.BeginChanges();
			projectElement.SetTaskLinkedObject(selectedObject);
			projectElement.EndChanges();
		}

		/// <summary>
		/// The delay comes from the two dates the caller passes. If PreventChanges is not already
		/// set, it is raised for the SetDelay call and the finally block clears it even on failure.
		/// An outer setting is left untouched. A Master that is not a ProjectElement calls SetDelay
		/// directly.
		/// </summary>
		private static void UpdateDependencyDelay(DependencyCollision collision, DateTime beginDate, DateTime endDate)
		{
			if (collision != null)
			{
				if (collision.Master is ProjectElement projectElement)
				{
					var projectManager = projectElement.Project.ProjectManager;
					if (!projectManager.PreventChanges)
						try
						{
							projectManager.PreventChanges = true;
							collision.Dependency.SetDelay(beginDate, endDate);
						}
						finally
						{
							projectManager.PreventChanges = false;
						}
					else
						collision.Dependency.SetDelay(beginDate, endDate);
				}
				else
				{
					collision.Dependency.SetDelay(beginDate, endDate);
				}
			}
		}

		#endregion
	}
}
