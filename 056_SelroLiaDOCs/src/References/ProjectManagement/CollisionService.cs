/*
 * Checks one project element for planning inconsistencies and yields a collision object for each
 * one found. CheckElementAndDependents streams the category checks first, then the compliance
 * collisions supplied by the owner's ComplyService. CheckElementCategories runs hierarchy, date,
 * link, child-bounds, dependency and resource checks, skipping any category listed in
 * ExcludeCategories. Dependency checks go through CheckDependencies, which hands each dependency
 * to CheckDependency, and that method compares dates per dependency type through
 * IsInDependencyCollision. The methods are lazy iterators, so no check runs until the caller
 * enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.References.ProjectManagement
{
	using Model.Parameters;

	/// <summary>
	/// Сервис для проверки коллизий.
	/// </summary>
	public class CollisionService
	{
		/// <summary>
		/// Owning manager, used to resolve task guids to elements and to reach the compliance
		/// service.
		/// </summary>
		private readonly ProjectManager _owner;
		/// <summary>
		/// Shared dependency collection queried for parent links and for dependencies starting at
		/// an element.
		/// </summary>
		private readonly DependenciesCollection _dependencies;

		internal CollisionService(ProjectManager manager, DependenciesCollection dependencies)
		{
			_owner = manager;
			_dependencies = dependencies;
		}

		/// <summary>
		/// Откидывает категории из проверки.
		/// </summary>
		public IEnumerable<CollisionCategories> ExcludeCategories { get; set; }

		/// <summary>
		/// Проверяет, есть ли коллизии у элемента и зависимых от него элементов.
		/// </summary>
		/// <param name="element">Элемент</param>
		/// <returns>IEnumerable{Collision}</returns>
		public IEnumerable<Collision> CheckElementAndDependents(ProjectElement element)
		{
			// Because this is an iterator, compliance collisions are only requested after every
			// category collision has been consumed.
			foreach (Collision collision in CheckElementCategories(element))
			{
				yield return collision;
			}

			List<Collision> complianceCollisions = _owner.ComplyService.GetComplianceCollisions(element);

			foreach (Collision collision in complianceCollisions)
			{
				yield return collision;
			}
		}

		public IEnumerable<Collision> CheckElementCategories(ProjectElement element)
		{
			bool checkHierarchy = true;
			bool checkDate      = true;
			bool checkLink      = true;
			bool checkResources = true;

			// A null ExcludeCategories leaves all four flags true, so every category is checked.
			if (ExcludeCategories != null)
			{
				checkHierarchy = !ExcludeCategories.Contains(CollisionCategories.Hierarchy);
				checkDate      = !ExcludeCategories.Contains(CollisionCategories.Dates);
				checkLink      = !ExcludeCategories.Contains(CollisionCategories.Links);
				checkResources = !ExcludeCategories.Contains(CollisionCategories.Resources);
			}

			if (checkHierarchy)
			{
				ProjectElement parent = element.Parent;

				// These are treated as the element's parent links; a consistent element has
				// exactly one, whose MasterTask is the parent's guid.
				IDependency[] parentDependencies = _dependencies.Where(null, element.SystemFields.Guid, DependencyType.ParentToChild,
					DependenciesCollection.MasterAndSlaveTaskOperator.Or).ToArray();

				// A root element that still has a parent-to-child dependency is reported with a
				// null parent.
				if (parent == null && parentDependencies.Length > 0)
				{
					yield return new HierarchyCollision(parent, element);
				}

				if (parent != null)
				{
					// Zero links, several links, or one link pointing at another master all count
					// as a hierarchy collision.
					if (parentDependencies.Length != 1 || (parentDependencies.Length == 1 && parentDependencies[0].MasterTask != parent.SystemFields.Guid))
					{
						yield return new HierarchyCollision(parent, element);
					}
				}

				IEnumerable<ProjectElement> children = element.Children.OfType<ProjectElement>();

				// A marker may contain only markers; one non-marker child is enough for a
				// collision.
				if (element.IsMarker)
				{
					if (children.Any(c => !c.IsMarker))
					{
						yield return new MarkerCollision(element);
					}
				}
			}

			// Control points are exempt; otherwise start and end are each tested against the
			// working time, in plan steps when the project plans in days.
			if (checkDate && !element.Class.IsControlPoint)
			{
				WorkTimeManager timeManager = element.WorkTimeManager;

				if (!PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(timeManager,
					element.StartDate, element.Project != null && element.Project.PlanInDays, element.Project?.PlanStepUnit))
				{
					yield return new DateCollision(element, DateCollision.Parameter.StartDate);
				}

				if (!PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(timeManager,
					element.EndDate, element.Project != null && element.Project.PlanInDays, element.Project?.PlanStepUnit))
				{
					yield return new DateCollision(element, DateCollision.Parameter.EndDate);
				}
			}

			if (checkLink)
			{
				// A missing linked object only collides when the class asks for a linked reference
				// or type.
				if (element.Class.IsDerivedFromDirectPeChild)
				{
					DesktopObject linkedObject = element.LinkedObject;

					if (linkedObject == null)
					{
						if (element.Class.LinkedReference != null || element.Class.LinkedType != null)
						{
							yield return new LinkAbsenceCollision(element);
						}
					}
					else
					{
						// проверка на любое различие синхронизируемых параметров
						AssociatedParameterInfo[] differents = element.Class.GetAssociatedParameters(element)
							.Where(p => AssociatedParametersCopier.IsDifference(element, linkedObject, p))
							.ToArray();

						//проверка на синхронизацию элемента с объектом
						if (differents.Any())
						{
							// Each differing pair is reported together with the element-side
							// parameter info taken from its source parameter.
							yield return new LinkParametersCollision(element,
								differents.Select(p => element[p.SourceObjectParameter].ParameterInfo).ToArray(), differents);
						}
					}
				}

				// Subordinates and supervisors whose synchronized dates disagree with this element
				// are reported with distinct collision types.
				foreach (ProjectElement linkedElement in element.GetSubordinates())
				{
					if (element.HasSyncDatesErrors(linkedElement))
					{
						yield return new LinkSubordinateCollision(element, linkedElement);
					}
				}

				foreach (ProjectElement linkedElement in element.GetSupervisors())
				{
					if (element.HasSyncDatesErrors(linkedElement))
					{
						yield return new LinkSupervisorCollision(element, linkedElement);
					}
				}
			}

			if (checkHierarchy)
			{
				// Child control points are ignored when computing the span the parent must cover.
				ProjectElement[] children = element.Children.OfType<ProjectElement>()
					.Where(x => x.Class.IsControlPoint == false).ToArray();

				if (children.Any())
				{
					bool planInDay = element.Project != null && element.Project.PlanInDays;
					DateTime minChildrenStart = children.Select(e => e.StartDate.GetDateTime()).Min();
					DateTime maxChildrenEnd = children.Select(e => e.EndDate.GetDateTime()).Max();

					if (!planInDay)
					{
						// Exact comparison: a child starting even one minute before the parent is
						// a collision.
						if (minChildrenStart < element.StartDate || maxChildrenEnd > element.EndDate)
						{
							yield return new ParentCollision(element, minChildrenStart, maxChildrenEnd);
						}
					}
					else
					{
						// In plan-step mode only the floored values are compared, so a child and
						// parent starting at different times within the same step do not collide.
						if (PlanInStepWorktimeCalculator.Floor(minChildrenStart, element.Project?.PlanStepUnit)
							< PlanInStepWorktimeCalculator.Floor(element.StartDate.GetDateTime(), element.Project?.PlanStepUnit)
							|| (PlanInStepWorktimeCalculator.Floor(maxChildrenEnd, element.Project?.PlanStepUnit)
							> PlanInStepWorktimeCalculator.Floor(element.EndDate.GetDateTime(), element.Project?.PlanStepUnit)))
						{
							yield return new ParentCollision(element, minChildrenStart, maxChildrenEnd);
						}
					}
				}

				// Dependency checks belong to the hierarchy category and are skipped with it.
				foreach (Collision collision in CheckDependencies(element))
				{
					yield return collision;
				}
			}

			if (checkResources)
			{
				ResourcesManager resourcesManager = element.ResourcesManager;

				// Resource collisions are only read when the manager has loaded and already
				// evaluated them; they are not computed here.
				if (resourcesManager != null && resourcesManager.IsLoaded && resourcesManager.CollisionsEvaluated)
				{
					foreach (ResourcesCollectionCollision collision in resourcesManager.GetCollisions(element))
					{
						yield return collision;
					}
				}
			}
		}

		private IEnumerable<Collision> CheckDependencies(ProjectElement element)
		{
			// One list is reused for every dependency, filled by CheckDependency, yielded and
			// cleared before the next.
			List<Collision> result = new List<Collision>();

			foreach (IDependency dependency in 
				_dependencies.Where(element.SystemFields.Guid, null, DependenciesCollection.MasterAndSlaveTaskOperator.Or))
			{
				// Skipped only when the dependency uses a delay and the element has no work time;
				// with UseDelay false it is still checked, which matters for parent-to-child
				// links.
				if (!dependency.UseDelay || !element.WorkTimeManager.IsEmpty)
				{
					ProjectElement slaveElement = _owner.GetProjectElement(dependency.SlaveTask);
					CheckDependency(dependency, element, slaveElement, result);

					foreach (Collision collision in result)
						yield return collision;

					result.Clear();
				}
			}
		}

		/// <summary>
		/// Uses the task itself when it is already a ProjectElement, otherwise looks it up by guid;
		/// null stays null.
		/// </summary>
		private ProjectElement GetElement(ITask task)
		{
			if (task == null)
				return null;

			return task as ProjectElement ?? _owner.GetProjectElement(task.Guid);
		}

		internal void CheckDependency(IDependency dependency, ITask masterTask, ITask task, ICollection<Collision> result)
		{
			ProjectElement slaveElement = GetElement(task);
			ProjectElement element = GetElement(masterTask);
			
			// If either side cannot be resolved, a single collision records whichever side was
			// found and no date check runs.
			if (slaveElement == null || element == null)
			{
				result.Add(new DependentObjectNotExistCollision(element, slaveElement, dependency));
				return;
			}

			// Day planning applies if either project plans in days, but the step unit always comes
			// from the master's project.
			bool planInDays = (masterTask.Project != null && masterTask.Project.PlanInDays) ||
				(task.Project != null && task.Project.PlanInDays);
			var planStepUnit = masterTask.Project?.PlanStepUnit;

			switch (dependency.Type)
			{
				case DependencyType.FinishToStart:
					if (IsInDependencyCollision(dependency, task.StartDate, masterTask.EndDate, planInDays, planStepUnit))
						result.Add(new FinishToStartCollision(element, slaveElement, dependency));
					break;

				case DependencyType.FinishToFinish:
					if (IsInDependencyCollision(dependency, task.EndDate, masterTask.EndDate, planInDays, planStepUnit))
						result.Add(new FinishToFinishCollision(element, slaveElement, dependency));
					break;

				case DependencyType.StartToStart:
					if (IsInDependencyCollision(dependency, task.StartDate, masterTask.StartDate, planInDays, planStepUnit))
						result.Add(new StartToStartCollision(element, slaveElement, dependency));
					break;

				case DependencyType.StartToFinish:
					if (IsInDependencyCollision(dependency, task.EndDate, masterTask.StartDate, planInDays, planStepUnit))
						result.Add(new StartToFinishCollision(element, slaveElement, dependency));
					break;

				case DependencyType.ParentToChild:
					// Child control points never produce parent-bounds collisions.
					if (task.Class.IsControlPoint)
						break;

					if (!planInDays)
					{
						// Each violated bound yields its own collision, so one child can give two,
						// carrying the master's fixed-start or fixed-end flag.
						if (task.StartDate < masterTask.StartDate)
							result.Add(new ChildrenStartCollision(element, slaveElement, masterTask.StartFixed));

						if (task.EndDate > masterTask.EndDate)
							result.Add(new ChildrenFinishCollision(element, slaveElement, masterTask.EndFixed));
					}
					else
					{
						if (PlanInStepWorktimeCalculator.Floor(task.StartDate, planStepUnit) 
							< PlanInStepWorktimeCalculator.Floor(masterTask.StartDate, planStepUnit))
						{
							result.Add(new ChildrenStartCollision(element, slaveElement, masterTask.StartFixed));
						}
						if (PlanInStepWorktimeCalculator.Floor(task.EndDate, planStepUnit) 
							> PlanInStepWorktimeCalculator.Floor(masterTask.EndDate, planStepUnit))
						{
							result.Add(new ChildrenFinishCollision(element, slaveElement, masterTask.EndFixed));
						}
					}
					break;

				// Synchronization dependencies produce nothing here.
				case DependencyType.Synchronization:
					break;

				default:
					// Any other type throws, which surfaces while the caller enumerates
					// CheckDependencies.
					throw new InvalidOperationException("Unsupported dependency type");
			}
		}

		private bool IsInDependencyCollision(IDependency dependency, DateTime slaveDate, DateTime masterDate, bool planInDays, Unit planStepUnit)
		{
			// Without a delay the four date dependency types never collide.
			if (!dependency.UseDelay)
				return false;

			DateTime childMaxDate = dependency.ShiftDate(masterDate, false, false);
			// Without a delay range both bounds are the same shifted date.
			DateTime childMinDate = dependency.CanUseDelayRange
				? dependency.ShiftDate(masterDate, true, false)
				: childMaxDate;

			// Flooring all three dates to the plan step makes sub-step differences irrelevant.
			if (planInDays)
			{
				slaveDate = PlanInStepWorktimeCalculator.Floor(slaveDate, planStepUnit);
				childMaxDate = PlanInStepWorktimeCalculator.Floor(childMaxDate, planStepUnit);
				childMinDate = PlanInStepWorktimeCalculator.Floor(childMinDate, planStepUnit);
			}

			// With a range the slave date must lie inclusively between the two shifted dates: if
			// they are the 10th and 15th, the 12th passes while the 9th or 16th collides. Without
			// a range only exact equality passes.
			return dependency.CanUseDelayRange ? (slaveDate < childMaxDate || slaveDate > childMinDate) : slaveDate != childMaxDate;
		}
	}
}
