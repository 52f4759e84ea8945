/*
 * Builds typed wrappers for project management objects, checks whether a new child object may be
 * created, and keeps the ProjectManager instances that group projects together. The nested Factory
 * supplies the special events, the parameters loaded with each object, and the reference and class
 * tree built from a master group. The CreateManager overloads first look for an existing manager
 * in the shared _managers list that already contains the project or its nearest ancestor project,
 * and only create and register a new one when none is found. Two internal Raise/On methods forward
 * element and link changes to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Events;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Script;
using SelroLia.DOCs.Model.Service;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Units;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Provides access to the objects and classes of project management structure.
	/// </summary>
	public class ProjectManagementReference : SpecialReference<ProjectManagementReferenceObject>
	{
		/// <summary>
		/// Represents reference unique identifier.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("{86EF25D4-F431-4607-BE15-F52B551022FF}");

		public class Factory : SpecialReferenceFactory<ProjectManagementReference, ProjectManagementTypes>
		{
			/// <summary>
			/// One static array shared by every factory instance; it currently lists a single
			/// event, the mail task state change.
			/// </summary>
			private static SpecialReferenceEvent[] _events = new SpecialReferenceEvent[]
			{
				ProjectManagementEvents.MailTaskStateChangedEvent,
			};

			protected internal override IEnumerable<SpecialReferenceEvent> GetSpecialEvents()
			{
				return _events;
			}

			/// <summary>
			/// Adds every field key listed below to the load settings, so objects of this reference
			/// arrive with these values. The list also includes two fields declared on Project, not
			/// on the base object. Three links are checked with false and the Plan link with true.
			/// </summary>
			public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
			{
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ActualEndDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ActualStartDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Denotation);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Duration);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.DurationInDays);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.EndDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.EndFixed);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ExpectedEndDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.IsMarker);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Name);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Number);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Priority);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Progress);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ProgressSetMethod);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.StartDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.StartFixed);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.State);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ActualElementId);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.PlanningSpace);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.PlanInDays);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.CheckDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.SummaryActualResourcesWorkLoad);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.SummaryPlannedResourcesWorkLoad);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.WorkloadSetMethod);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.SummaryWorkLoad);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.Workload);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.ActualWorkLoad);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.SummaryActualWorkLoad);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.CustomExpectedStartDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.CustomExpectedEndDate);
				settings.Add(ProjectManagementReferenceObject.FieldKeys.IsAccessesUsed);

				settings.CheckLink(ProjectManagementReferenceObject.RelationKeys.StyleSet, false);
				settings.CheckLink(ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints, false);
				settings.CheckLink(ProjectManagementReferenceObject.RelationKeys.Labels, false);

				settings.CheckLink(ProjectManagementReferenceObject.RelationKeys.Plan, true);

				settings.Add(Project.ProjectFields.CalcTimeByResources);
				settings.Add(Project.ProjectFields.UseDefaultStateChangeAlgorithm);
			}

			internal Factory()
			{
			}

			/// <summary>
			/// Uses the private master-group constructor, which is reachable here only because
			/// Factory is nested in this class.
			/// </summary>
			public override ProjectManagementReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProjectManagementReference(masterGroup);
			}

			public override ProjectManagementTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProjectManagementTypes(masterGroup);
			}
		}

		/// <summary>
		/// Binds the reference to the given connection under the fixed ReferenceId.
		/// </summary>
		public ProjectManagementReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private ProjectManagementReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Occurs when the element is changed in the project tree.
		/// </summary>
		public event Action<ProjectElementChangedArgs> ProjectElementChanged;

		/// <summary>
		/// Raises <see cref="ProjectElementChanged "/> event.
		/// </summary>
		/// <param name="args"></param>
		internal void RaiseProjectElementChanged(ProjectElementChangedArgs args)
		{
			// The null-conditional call makes raising the event a no-op when there are no
			// subscribers.
			ProjectElementChanged?.Invoke(args);
		}

		/// <summary>
		/// Occurs when the <see cref="ProjectElementLink"/> is changed.
		/// </summary>
		public event Action<ProjectElementLinkChangedArgs> ProjectElementLinkChanged;

		internal void OnProjectElementLinkChanged(ProjectElementLinkChangedArgs obj)
		{
			ProjectElementLinkChanged?.Invoke(obj);
		}

		/// <summary>
		/// Gets or sets value indicating locking date of parameters during recalculate data operation.
		/// </summary>
		public bool IsLockedDateUpdate
		{
			// Plain backing field with no side effects; setting it does not itself trigger or stop
			// any recalculation here.
			get => _lockDateUpdate;
			set => _lockDateUpdate = value;
		}
		private bool  _lockDateUpdate;

		/// <summary>
		/// Gets classes of project management structure.
		/// </summary>
		public new ProjectManagementTypes Classes => (ProjectManagementTypes)base.Classes;

		/// <summary>
		/// Returns inheritor  class of <see cref="ProjectManagementReferenceObject"/> for the given <see cref="ClassObject"/>.
		/// </summary>
		/// <param name="classObject"></param>
		/// <returns></returns>
		protected override ProjectManagementReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Anything that is not a ProjectManagementType gets no wrapper and yields null.
			ProjectManagementType type = classObject as ProjectManagementType;
			if (type == null)
				return null;

			// The flags are tested in this order and the first true one wins, so a type with
			// several flags set gets the wrapper of the earliest match. A type with none of them
			// falls through to the plain base object.
			if (type.IsSubassembly)
				return new Subassembly(this);
			if (type.IsManufacturePosition)
				return new ManufacturePosition(this);
			if (type.IsLaunchPosition)
				return new LaunchPosition(this);
			if (type.IsTask)
				return new Task(this);
			if (type.IsProject)
				return new Project(this);
			if (type.IsControlPoint)
				return new ControlPointReferenceObject(this);
			if (type.IsProjectElement)
				return new ProjectElement(this);
			if (type.IsProjectFolder)
				return new ProjectFolder(this);

			return new ProjectManagementReferenceObject(this);
		}

		/// <summary>
		/// Gets or sets attribute indicating the creation of project plan now.
		/// </summary>
		internal bool IsPlanCreating { get;  set;}

		/// <inheritdoc />
		protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
		{
			// When the parent is not a ProjectElement (or is null), parent stays null and the
			// access and state checks below are skipped.
			var parent = parentObject as ProjectElement;
			var type = classObject as ProjectManagementType;
			if (type != null && type.IsProject)
			{
				// A missing global calendar always throws for a new project, even when
				// throwOnError is false.
				if (Connection.References.GlobalParameters.GlobalCalendar == null)
				{
					throw new InvalidOperationException(Resources.Strings.Messages.GlobalCalendarNotSetError);
				}
			}

			// A parent without Children access rejects the new object: it throws or returns false
			// depending on throwOnError.
			if (parent != null && !parent.HasAccess(ProjectAccesses.Children))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Messages.NoAccessToCreateChildObject, parent));
				}
				else
				{
					return false;
				}

			}
			// Only parents in Plan, Executing or Suspended may get children; for example, a
			// Completed or Aborted parent is rejected. Setting IsPlanCreating lifts this check.
			if (parent != null && !IsPlanCreating  && parent.State != ProjectElementState.Plan && parent.State != ProjectElementState.Executing && parent.State != ProjectElementState.Suspended)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Messages.CannotCreateChildObjectCauseOfState, parent, ProjectElementStateExt.GetString(parent.State)));
				}
				else
				{
					return false;
				}
			}
			// The base validation runs only after every check here has passed.
			return base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists);
		}

		public ProjectElement CreateProjectElementObject(ProjectManagementType type, DesktopObject linkedObject, ProjectElement parent)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			if (linkedObject == null)
				throw new ArgumentNullException(nameof(linkedObject));

			var ret = CreateReferenceObject(parent, type) as ProjectElement;
			// Parameter syncing is switched on only when the linked object is already added.
			ret.SyncParameters = linkedObject.IsAdded;
			// A save set is created only if the element lacks one, so the linked reference object
			// can be added to it.
			if (ret.SaveSet == null)
			{
				ret.CreateSaveSet();
			}
			if (linkedObject is ReferenceObject ro)
			{
				ret.SaveSet.Add(ro);
			}
			// Non-reference desktop objects are not added to the save set but are still attached
			// as the linked object.
			ret.SetTaskLinkedObject(linkedObject);
			return ret;
		}

        public void SetUndoManager(UndoManager undoManager)
        {
			// The undo manager is bound to this reference first, then handed to each manager
			// created so far; managers made later by CreateManager take the current UndoManager
			// when created.
			undoManager.SetReference(this);
            _managers.ForEach(m => m.SetUndoManager(undoManager));
        }

        /// <summary>
        /// Each ProjectManager may hold several projects. This list is the lookup used by every
        /// CreateManager and CreateNewManager call.
        /// </summary>
        private List<ProjectManager> _managers = new List<ProjectManager>();
        
        internal ProjectManager CreateManager(Project project)
        {
            ProjectManager ret = null;
			// A new or prototyped project is not yet known to any manager, so the search uses its
			// nearest ancestor project instead; an existing project is searched for directly.
			if (project.IsNew || project.Prototype != null)
			{
                var parent = FindParentProject(project.Parent);
                if (parent != null)
                {
                    ret = _managers.FirstOrDefault(mgr => mgr.ContainsProject(parent));
                }
            }
			else
			{
                ret = _managers.FirstOrDefault(mgr => mgr.ContainsProject(project));
            }
            if (ret == null)
            {
                ret = new ProjectManager(project);
                ret.SetUndoManager(UndoManager);
                _managers.Add(ret);

                // All descendant projects are loaded recursively to find managers that should be
                // absorbed by the new one.
                var children = project.Children.RecursiveLoad().OfType<Project>().ToHashSet();
                if (children.Count > 0)
                {
                    // Only managers with exactly one owner whose main project is one of those
                    // descendants are dropped. For example, if child project B had its own manager
                    // when manager A is created, B's manager is removed, the caches of its owners
                    // and projects are reset, and A is reloaded to cover B.
                    var prjManagers = _managers.Where(x => x.Owners.Count == 1 && children.Contains(x.Project)).ToArray();
                    prjManagers.ForEach(x => _managers.Remove(x));
                    prjManagers.SelectMany(x => x.Owners.Concat(x.Projects)).Distinct().ForEach(x => x.ResetProjectManagerCache());
                    ret.Reload();
                }
            }
            else
            {
                // Reaching here for a new or prototyped project means the ancestor's manager was
                // found, so the project is registered with it.
                if (project.IsNew || project.Prototype != null)
                {
                    ret.RegisterProject(project);
                }
			}
            return ret;
        }

        /// <summary>
        /// Reuses the manager of the first listed project that already has one, otherwise creates
        /// one from the first project; then registers every project with it. An empty sequence
        /// returns null.
        /// </summary>
        public ProjectManager CreateManager(IEnumerable<Project> projects)
        {
            ProjectManager ret = null;
            if (projects.Any())
            {
                foreach (var project in projects)
                {
                    ret = _managers.FirstOrDefault(mgr => mgr.ContainsProject(project));
                    if (ret != null)
                    {
                        break;
                    }
                }
                if (ret == null)
                {
                    ret = new ProjectManager(projects.First());
                    ret.SetUndoManager(UndoManager);
                    _managers.Add(ret);
                }
                foreach (var project in projects)
                {
                    ret.RegisterProject(project);
                }
            }
            return ret;
		}

        public ProjectManager CreateNewManager(IEnumerable<Project> projects)
        {
            // Always creates a fresh manager without searching the list; the first project is the
            // main one and the rest are registered as owner projects. An empty sequence makes
            // First throw InvalidOperationException.
            var ret = new ProjectManager(projects.First());
            projects.Skip(1).ForEach(p => ret.RegisterOwnerProject(p));
            _managers.Add(ret);
            return ret;
		}

        /// <summary>
        /// Walks up the Parent chain, starting at the given element itself, and returns the first
        /// Project found, or null after passing the root.
        /// </summary>
        private static Project FindParentProject(ProjectElement element)
        {
            if (element == null)
            {
                return null;
            }
            if (element is Project)
            {
                return element as Project;
            }
            return FindParentProject(element.Parent);
		}
	}
}
