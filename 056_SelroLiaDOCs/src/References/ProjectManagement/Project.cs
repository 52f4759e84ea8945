/*
 * Project wraps a project record: typed accessors read and write its parameters and links through
 * GUID keys. The record's change hooks work together. OnBeginChanges records the old plan step
 * unit and, for a new record, fills defaults. OnParameterChanged and OnLinkChanged set pending
 * flags. OnSave acts on those flags by recalculating control-point offsets and dependency delays,
 * then clears them. The ProjectManager and ResourcesManager are built lazily and cached per
 * instance. CreatePlanningProject copies the project tree into a linked plan, and
 * ProjectParameters vetoes some task send mode values.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.ManagementObjects;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.ProjectManagement.Borrowing;
using SelroLia.DOCs.Model.ProjectManagement.UI;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Borrowing;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Costs;
using SelroLia.DOCs.Model.References.CreatableObjects;
using SelroLia.DOCs.Model.References.Labels;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.Units;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Notifications;
using SelroLia.DOCs.Reminders;
using SelroLia.DOCs.ReportTemplateProviders.ProjectManagement;
using SelroLia.DOCs.Resources.PermissionNames;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectManagementAccess;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Utils;

// ReSharper disable once CheckNamespace
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class Project : ProjectElement, IProject, ITask
	{
		#region Консты...

		#region class ProjectFields

		/// <summary>
		/// GUID keys of project-level parameters, read through the object's indexer by the typed
		/// properties further down.
		/// </summary>
		public static class ProjectFields
		{
			public static readonly Guid Header = new Guid("e32fa497-0422-4a01-bb91-cb86795d18f2");

			public static readonly Guid Footer = new Guid("036cf7a6-f996-46c5-9f4a-51244777b0ba");

			public static readonly Guid DifferentFirstPage = new Guid("9d907d67-bbff-40df-82ed-dfe6e7fec9bb");

			public static readonly Guid FirstPageHeader = new Guid("9eae0ac5-7214-41dc-a37d-072275987058");

			public static readonly Guid FirstPageFooter = new Guid("9bdc0a56-885d-4f40-9f71-599418800a14");

			public static readonly Guid DifferentLastPage = new Guid("7db093fe-cc6f-45d4-90e9-00fbcf466a2e");

			public static readonly Guid LastPageHeader = new Guid("d1510d19-c05c-4f72-b766-0d554014ba13");

			public static readonly Guid AutorunMacroMethod = new Guid("4ad46da0-7631-4761-9206-7a2166fe6a6e");

			public static readonly Guid PrecheckMacroMethod = new Guid("34ac2a63-d88b-4690-986f-1740fc249b7a");

			public static readonly Guid LastPageFooter = new Guid("ebb3202b-83fb-4c09-abe2-57a9ace79e0e");

			public static readonly Guid PlanInDaysCalculationMode = new Guid("51930515-200f-4949-a4b4-ad87ed18b92e");

			public static readonly Guid CalcTimeByResources = new Guid("91534c7f-d53b-4c79-8ef1-e73fddef8843");

			public static readonly Guid UseDefaultStateChangeAlgorithm = new Guid("03d8e9db-0e29-4bec-9424-aea3a4713abe");

			public static readonly Guid CalcControlPointOffsetByCalendar = new Guid("063e2962-02ad-4b21-a203-a4eca3c1ff31");
		}

		#endregion
		#region class ProjectRelationKeys

		/// <summary>
		/// Keys of the project's link groups; AutorunMacro reuses the system parameter group key
		/// rather than a key of its own.
		/// </summary>
		public class ProjectRelationKeys
		{
			public static readonly Guid HighlightedDates = new Guid("279bf3a5-6637-4be4-8cc1-e58050704267");

			public static readonly Guid PlanStepUnit = new Guid("795a5da2-9070-4db2-b5d2-217c41237422");

			public static readonly Guid AutorunMacro = SystemParameterGroups.AutorunMacro;
		}

		#endregion

		#endregion

		#region Поля...

		/// <summary>
		/// Identifies the reference that GetPlanPlanningSpace searches; the next field is the
		/// object looked up in it.
		/// </summary>
		private static readonly Guid _planningSpaceReferenceId = new Guid("2b688455-be77-408e-a7b8-efd6d840a36f");
		private static readonly Guid _planPlanningSpaceObjectId = new Guid("bde95a31-9474-4767-9a37-69f36cafc808");
		/// <summary>
		/// Macro that OnBeginChanges links as AutorunMacro on a new project if none is set yet.
		/// </summary>
		private static readonly Guid _defaultAutorunMacroId = new Guid("9fa63fca-9189-444e-9222-9866e534bba7");
		
		/// <summary>
		/// Toggled on every change of PlanInDays, so switching it off and back on before saving
		/// leaves it false; OnSave reads it and then clears it.
		/// </summary>
		private bool _planInDaysChanged;
		/// <summary>
		/// Set on any change of the calculation mode and cleared in OnSave after the recalculation
		/// it triggers.
		/// </summary>
		private bool _planInDaysCalcModeChanged;
		/// <summary>
		/// Set only when the planning space of a root project (no Parent) changes; OnSave then
		/// calls ChangePlanningSpace.
		/// </summary>
		private bool _changePlanSpace;
		/// <summary>
		/// Built on first access of ProjectManager; ResetProjectManagerCache drops it so the next
		/// access builds a new one.
		/// </summary>
		private ProjectManager _projectManager;
		/// <summary>
		/// Cached result of GetPlanPlanningSpace; it stays null when the lookup fails, so that
		/// lookup is retried on each call.
		/// </summary>
		private ReferenceObject _planSpaceObject;

		/// <summary>
		/// Cached manager; GetResourcesManager replaces it once it reports Destroyed.
		/// </summary>
		private ResourcesManager _resourcesManager;

		/// <summary>
		/// Plan step unit as it was when changes began; OnSave compares it with the current unit.
		/// </summary>
		private Unit _oldPlanUnit;

		#endregion

		#region Свойства...

		public ProjectManager ProjectManager
		{
			// Created from the reference on first use and reused after that.
			get { return _projectManager ?? (_projectManager = Reference.CreateManager(this)); }
		}

		public override ResourcesManager ResourcesManager
		{
			get { return GetResourcesManager(); }
		}

		public override bool HasResourcesManager
		{
			// Only reports whether a live manager is cached; unlike ResourcesManager it never
			// builds one.
			get { return _resourcesManager != null && !_resourcesManager.Destroyed; }
		}

		/// <summary>
		/// When set, GetResourcesManager builds the resources manager for this project instead of
		/// for the current instance.
		/// </summary>
		public Project OpenedProject { get; set; }

		public override WorkTimeManager WorkTimeManager
		{
			get
			{
				// The project's own calendar gets its working times loaded before use. The global
				// calendar is used as is, and null is returned if neither calendar exists.
				CalendarReferenceObject calendarRo = StorageCalendar;
				if (calendarRo == null)
				{
					calendarRo = Reference.Connection.References.GlobalParameters.GlobalCalendar;
				}
				else
				{
					calendarRo.LoadWorkingTimes();
				}
				return calendarRo == null ? null : calendarRo.WorkTimeManager;
			}
		}

		#region Конфигурация

		#region Настройки планирования
		
		public PlanInDaysCalculationMode PlanInDaysCalculationMode
		{
			// Stored as an integer parameter and cast to and from the enum.
			get { return (PlanInDaysCalculationMode) PlanInDaysCalculationModeParameter.Value; }
			set { PlanInDaysCalculationModeParameter.Value = (int) value; }
		}
		
		#endregion

		#region Планы

		public bool HasPlan
		{
			get
			{
				// Returns false early when the link is known to be empty. If the linked ids are
				// already loaded, it answers true without a query; otherwise it fetches the linked
				// objects and counts them.
				OneToManyLink plans = (OneToManyLink)ToMany[ProjectManagementReferenceObject.RelationKeys.Plan];

				if (plans.IsEmptyLinkedObjects)
					return false;

				return plans.IsLinkedObjectIdsLoaded || plans.GetObjectsFromReference(Reference).Count > 0;
			}
		}

		#endregion

		#region Алгоритм смены состояния

		public bool UseDefaultStateChangeAlgorithm 
		{
			get { return UseDefaultStateChangeAlgorithmParameter.Value; }
			set { UseDefaultStateChangeAlgorithmParameter.Value = value; }
		}

		#endregion

		#endregion

		#region Планы

		public ReadOnlyCollection<Project> Plans
		{
			// Queries the link on every call, keeps only Project objects and returns a new
			// read-only list each time.
			get { return ((OneToManyLink)ToMany[ProjectManagementReferenceObject.RelationKeys.Plan]).GetObjectsFromReference(Reference).OfType<Project>().ToList().AsReadOnly();}
		}

		#endregion

		#endregion

		private ResourcesManager GetResourcesManager()
		{
			// A destroyed manager is discarded here so the next check rebuilds it.
			if (_resourcesManager?.Destroyed ?? false)
				_resourcesManager = null;

			if (_resourcesManager == null)
				_resourcesManager = ResourcesManager.GetResourcesManager(OpenedProject ?? this);
			
			return _resourcesManager;
		}

		internal void ResetResourcesManagerCache()
		{
			_resourcesManager = null;
		}

		internal void ResetProjectManagerCache()
		{
			_projectManager = null;
		}

		protected override void OnBeginChanges(bool isAdded)
		{
			// Captured before base processing so OnSave can tell whether the plan step unit
			// changed during this edit.
			_oldPlanUnit = PlanStepUnit;
			
			// A new object in a reference that has neither a storage nor link info first asks the
			// connection's reference cache for a ProjectManagementReference for that reference.
			if (isAdded && Reference.FindStorageInReference() == null && Reference.LinkInfo == null)
				ReferenceCache.Create(Reference.Connection).Get<ProjectManagementReference>(Reference, true);

			//Обработка порядка вызова OnBeginChanges для объектов этой ссылки
			base.OnBeginChanges(isAdded);
			
			if (isAdded)
			{
				//Заполнение полей пространства планирования
				ProjectElement parent = Parent;
				if (parent != null)
				{
					// A child project inherits the planning space of its parent.
					PlanningSpace.Value = parent.GetPlanningSpace();
				}
				
				//Заполнение полей календаря
				if (Calendar == null)
				{
					// Calendar fallback order: the parent's project calendar, then the global
					// calendar.
					if (parent?.Project != null)
					{
						Calendar = parent.Project.Calendar;
					}
					if (Calendar == null)
					{
						Calendar = Reference.Connection.References.GlobalParameters.GlobalCalendar;
					}
				}
				
				//Макрос по умолчанию
				if (AutorunMacro == null)
					AutorunMacro = Reference.Connection.References.Macros.Find(_defaultAutorunMacroId) as CodeMacro;

				// Copies the mode from the parent's project; a root project, or a parent without a
				// project, gets FullRound.
				PlanInDaysCalculationMode = Parent?.Project?.PlanInDaysCalculationMode ?? PlanInDaysCalculationMode.FullRound;

				// Only root projects are shown on the road map by default.
				if (Parent == null)
					ShowOnRoadMap.Value = true;
				
				// On creation, the creating user gets an unlimited access entry if access control
				// is on.
				if (IsAccessesUsed)
					RegisterAccess();

				// Applies to a copy whose context has a CreatePlan key and a SourceObjects Guid
				// array holding this object's Guid. The prototype then gets this object linked as
				// its plan.
				if (SaveSet is ReferenceObjectCopySet copySet
				    && (copySet.Context?.Parameters.ContainsKey("CreatePlan") ?? false)
				    && copySet.Context.Parameters.TryGetValue("SourceObjects", out object objIds)
				    && objIds is Guid[] ids
				    && ids.Contains(SystemFields.Guid))
				{
					Prototype.AddLinkedObject(ProjectManagementReferenceObject.RelationKeys.Plan, this);
				}
			}
		}
		
		protected override ReferenceObjectParameters CreateParameters()
		{
			// Returns the nested ProjectParameters, so that changes to the task send mode go
			// through its check.
			return new ProjectParameters(this);
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			
			// The planning-space change is applied after the base save, only for root projects
			// (see OnParameterChanged).
			if (_changePlanSpace)
				ChangePlanningSpace(PlanningSpace.Value);
			
			//Если изменилось поле В днях или ед. изм. шага плана, то нужно пересчитать смещение точки контроля
			if (_planInDaysChanged || _planInDaysCalcModeChanged || _oldPlanUnit.Guid != PlanStepUnit.Guid)
			{
				// Control points are recalculated first, then dependency delays, which receive the
				// old unit and whether PlanInDays flipped.
				RecalcControlPointsOffset();
				ProjectManager.DependencyService.RecalcDependenciesDelays(this, _oldPlanUnit, _planInDaysChanged);
			}
			
			// Cleared so that a later save without new changes does not recalculate again.
			_planInDaysChanged = false;
			_planInDaysCalcModeChanged = false;
			
			//при добавлении ресурсы удаляем сразу, так как этот функционал работает как Сохранить как..., но без учёта добавлений на диск
			//проверяем, что уже обработали
			if (isAdded && HasResourcesManager)
			{
				ResourcesManager.DeleteFromCache();
			}
		}

		private void RecalcControlPointsOffset()
		{
			// Loads every descendant control point whose offset type is not Date. Date-typed
			// points keep a fixed date and need no recalculation.
			var controlPoints =
				Children.RecursiveLoad()
				        .OfType<ControlPointReferenceObject>()
				        .Where(x => x.OffsetType.Value != (int) ControlPointReferenceObject.OffsetTypeEnum.Date)
				        .ToArray();

			// No matching control points means no save set is opened.
			if (controlPoints.Length == 0)
				return;
			
			// нужно выполнить на объектах вне контекста отложенного сохранения ссылки,
			// иначе будет блокировка из-за того, что сначала сохраняется объект, а потом ссылка.
			ReferenceObjectSaveSetExtensions.RunWithSaveSet(
				saveSet =>
				{
					controlPoints.ForEach(
						controlPoint =>
						{
							// Each point recalculates its offset inside the one shared save set,
							// so they are saved together.
							controlPoint.Modify(cp => cp.RecalcOffset(),
								saveSet);
						}
					);
				});
		}

		/// <summary>
		/// Linking a plan step unit turns PlanInDays on; removing the unit (addedObject null)
		/// leaves PlanInDays as it is.
		/// </summary>
		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			base.OnLinkChanged(link, addedObject, removedObject);

			// При установке единицы измерения шага плана переключаем расчёт в днях.
			if (link.LinkGroup.Guid == ProjectRelationKeys.PlanStepUnit && addedObject != null)
				PlanInDays.Value = true;
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);
			
			// Without a parameter there is nothing to dispatch on.
			if (p == null)
				return;
						
		   // Example: PlanInDays goes false to true to false before a save. The flag toggles twice
		   // and ends false, so OnSave skips the recalculation unless the unit or mode also
		   // changed.
		   if (p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.PlanInDays)
			{
				_planInDaysChanged = !_planInDaysChanged;

				// Turning days off unlinks the step unit, so PlanStepUnit falls back to its
				// default unit.
				if (!PlanInDays)
					PlanStepUnit = null;
				
				RaiseParameterChanged(p);
			}
		   else if (p.ParameterInfo.Guid == ProjectFields.PlanInDaysCalculationMode)
		   {
			   _planInDaysCalcModeChanged = true;
			   
			   RaiseParameterChanged(p);
		   }
			else if (p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.ProgressSetMethod
				|| p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.WorkloadSetMethod)
			{
				RaiseParameterChanged(p);
			}
			else if (p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.IsAccessesUsed)
			{
				// Switching access control on registers the current user; switching it off does
				// nothing here.
				if ((bool) p.Value)
					RegisterAccess();
			}
		    else if (p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.PlanningSpace)
		    {
			    // Child projects get their planning space from the parent, so only a root change
			    // is queued for save.
			    if (Parent == null)
				    _changePlanSpace = true;
		    }
			}

		private void RegisterAccess()
		{
			// A new entry is created only if the user has no live entry, meaning none that is in
			// the recycle bin or deleted. Repeated calls therefore add no duplicates.
			var user = Reference.Connection.ClientView.GetUser();
			if (!Accesses.AsList.Any(o => !o.IsInRecycleBin
				&& !o.IsDeleted
				&& (Guid)o.UserId == user.SystemFields.Guid))
			{
				System.Action act = () =>
				{
					var accessObject = CreateAccessObject(ProjectManagementAccessTypes.Keys.ProjectManagementAccessObject)
						as ProjectManagementAccessObject;
					accessObject.UserId.Value = user.SystemFields.Guid;
					accessObject.UserName.Value = user.FullName.Value;
					accessObject.Access = ProjectAccesses.Unlimited;
					accessObject.EndChanges();
				};
				// The entry is created with Unlimited access inside ExecuteAccessFreeAction and
				// committed through EndChanges.
				ProjectManager.ExecuteAccessFreeAction(act);
			}
		}

		protected override string ToStringBase()
		{
			// Text form is the project name.
			return Name;
		}

		#region Implementation of IProject

		bool IProject.PlanInDays
		{
			// The BooleanParameter is converted to its bool value.
			get { return PlanInDays; }
		}

		#endregion

		internal Guid GetPlanPlanningSpace()
		{
			if (_planSpaceObject == null)
			{
				// Found only when the reference exists and its activity status is Normal;
				// otherwise the method returns Guid.Empty.
				ReferenceInfo ri = Reference.Connection.ReferenceCatalog.Find(_planningSpaceReferenceId);
				if (ri != null && ri.ActivityStatus == GroupActivityStatus.Normal)
					_planSpaceObject = ri.CreateReference().Find(_planPlanningSpaceObjectId);
			}
			return _planSpaceObject?.SystemFields.Guid ?? Guid.Empty;
		}

		public void ResetState()
		{
			// Resets this project and every descendant ProjectElement. All of them run under
			// change prevention and the plan-project operation, and are saved in a single save
			// set.
			var allItems = Children.RecursiveLoad().OfType<ProjectElement>().ToList();
			allItems.Add(this);
			ExecutionContextHelper.Make(ProjectManager.RunOperationWithPreventingChanges)
				.Add(ProjectManager.RunOperationOnPlanProjectInternal, allItems.ToArray())
				.Add<ReferenceObjectSaveSet>(ReferenceObjectSaveSetExtensions.RunWithSaveSet)
				.Run(
					saveSet =>
					{
						foreach (ProjectElement pe in allItems)
						{
							pe.BeginChanges(true);
							// Each element is reset to planning and added to the shared save set,
							// so all resets are saved together.
							pe.ResetStateToPlanning();
							saveSet.Add(pe);
						}
					});
		}

		/// <summary>
		/// Copies the project tree into a new plan under projectFolder, sets the plan's name and
		/// denotation, and links the plan to this project. It returns false if the copy fails or no
		/// copy of this project was made.
		/// </summary>
		public async Task<bool> CreatePlanningProject(string name, string denotation, ProjectFolder projectFolder, CancellationToken cancellationToken)
		{
			// Guid.Empty when the planning space reference is missing or inactive; every copied
			// Project still gets this value.
			Guid planningSpace = GetPlanPlanningSpace();

			var bpm = new BorrowProjectManager();
			bpm.Initialize(this);

			bpm.Struct.AdditionalName = SelroLia.DOCs.Resources.ProjectManagement.Texts.Plan;
			bpm.Struct.AddUniqueParameter(Name.ParameterInfo, name);
			bpm.Struct.AddUniqueParameter(Denotation.ParameterInfo, denotation);
			bpm.Struct.DestinationObject = projectFolder;
			// Applies the fixed copy settings below.
			SetCopyProperties(bpm);
			
			Project plan = null;
			ProjectManagementReference pmReference = null,
			                           pmSourceReference = null;
			bpm.OnSetParameters = (sourceObject, newObject) =>
			                      {
				                      // Runs for each copied object; every copy remembers the Guid
				                      // of its source in ActualElementId.
				                      newObject.ActualElementId.Value = sourceObject.SystemFields.Guid;
				                      var newProject = newObject as Project;
				                      if (newProject != null)
				                      {
					                      newProject.PlanningSpace.Value = planningSpace;

					                      // The copy made from this very project is recognised by
					                      // Id, becomes the plan and marks its reference as
					                      // creating a plan.
					                      if (sourceObject.SystemFields.Id == SystemFields.Id)
					                      {
						                      plan = newProject;
						                      plan.Name.Value = name;
						                      plan.Denotation.Value = denotation;
						                      pmSourceReference = newProject.Reference;
						                      pmSourceReference.IsPlanCreating = true;
						                      return;
					                      }
				                      }

				                      // The first other copied object marks its reference as
				                      // creating a plan. The root copy returns earlier, so it
				                      // never takes this path.
				                      if (pmReference == null)
				                      {
					                      pmReference = newObject.Reference;
					                      pmReference.IsPlanCreating = true;
				                      }
			                      };

			bool success = false;

			try
			{
				// ConfigureAwait(true) resumes on the captured context, so the linking below runs
				// there.
				success = await bpm.Execute(null, null, cancellationToken).ConfigureAwait(true);
			}
			finally
			{
				// The flags are cleared in finally, so an exception or cancellation during the
				// copy does not leave a reference marked as creating a plan.
				if (pmReference != null)
					pmReference.IsPlanCreating = false;

				if (pmSourceReference != null && pmSourceReference.IsPlanCreating)
					pmSourceReference.IsPlanCreating = false;
			}

			if (success && plan != null)
			{
				// The plan is linked only after a successful copy that produced the root copy.
				this.Modify(p => p.AddLinkedObject(ProjectManagementReferenceObject.RelationKeys.Plan, plan));

				return true;
			}

			return false;
		}

		private static void SetCopyProperties(BorrowProjectManager borrowManager)
		{
			// The settings keep plan dates and leave dates unshifted. They copy dependencies, all
			// three resource kinds, accesses, labels, calendar and additional objects, and do not
			// return the copy to planning.
			var parameters = borrowManager.Settings.Parameters;

			// set default settings
			parameters[AdditionalBorrowProjectSettings.ReturnToPlanning] = false;
			parameters[AdditionalBorrowProjectSettings.ChangeDateFlag] = false;
			parameters[AdditionalBorrowProjectSettings.SavePlanDates] = true;
			parameters[AdditionalBorrowProjectSettings.CopyInnerDependencies] = true;
			parameters[AdditionalBorrowProjectSettings.CopyPredefinedResources] = true;
			parameters[AdditionalBorrowProjectSettings.CopyPlannedResources] = true;
			parameters[AdditionalBorrowProjectSettings.CopyActualResources] = true;
			parameters[AdditionalBorrowProjectSettings.CopyAccesses] = true;
			parameters[AdditionalBorrowProjectSettings.CopyLabels] = true;
			parameters[AdditionalBorrowProjectSettings.CopyCalendar] = true;
			parameters[AdditionalBorrowProjectSettings.CopyAdditionalObjects] = true;
		}

		#region Конструкторы...

		/// <summary>
		/// Internal: instances come from the reference, which later builds the manager through
		/// CreateManager.
		/// </summary>
		internal Project(ProjectManagementReference reference)
			: base(reference)
		{
		}

		#endregion

		#region Параметры...

		#region Настройки планирования

		/// <summary>
		/// Each accessor below casts the indexer result to the given parameter type; a parameter of
		/// another type throws InvalidCastException.
		/// </summary>
		public BooleanParameter PlanInDays
		{
			get { return (BooleanParameter)this[ProjectManagementReferenceObject.FieldKeys.PlanInDays]; }
		}

		/// <summary>
		/// Backing store of PlanInDaysCalculationMode; its change sets the mode flag read in
		/// OnSave.
		/// </summary>
		public Int32Parameter PlanInDaysCalculationModeParameter
		{
			get { return (Int32Parameter)this[ProjectFields.PlanInDaysCalculationMode]; }
		}

		/// <summary>
		/// Read-only bool views; no setter exists on the object.
		/// </summary>
		public bool CalcTimeByResources
		{
			get { return ((BooleanParameter)this[ProjectFields.CalcTimeByResources]).Value; }
		}

		public bool CalcControlPointOffsetByCalendar
		{
			get { return ((BooleanParameter)this[ProjectFields.CalcControlPointOffsetByCalendar]).Value; }
		}
		
		#endregion

		#region Права доступа

		/// <summary>
		/// Turning this on triggers RegisterAccess through OnParameterChanged.
		/// </summary>
		public BooleanParameter IsAccessesUsed
		{
			get { return (BooleanParameter)this[ProjectManagementReferenceObject.FieldKeys.IsAccessesUsed]; }
		}

		#endregion

		#region Учет

		/// <summary>
		/// A change to this or WorkloadSetMethod is raised again through RaiseParameterChanged.
		/// </summary>
		public Int32Parameter ProgressSetMethod
		{
			get { return (Int32Parameter)this[ProjectManagementReferenceObject.FieldKeys.ProgressSetMethod]; }
		}

		public Int32Parameter WorkloadSetMethod
		{
			get { return (Int32Parameter)this[ProjectManagementReferenceObject.FieldKeys.WorkloadSetMethod]; }
		}

		#endregion

		#region Пространство планирования

		/// <summary>
		/// A change on a root project is applied through ChangePlanningSpace during the next save.
		/// </summary>
		public GuidParameter PlanningSpace
		{
			get { return (GuidParameter)this[ProjectManagementReferenceObject.FieldKeys.PlanningSpace]; }
		}

		#endregion

		#region Шапка и Подвал

		/// <summary>
		/// Header and footer texts; the DifferentFirstPage and DifferentLastPage flags sit beside
		/// their own header and footer texts.
		/// </summary>
		public StringParameter Header
		{
			get { return (StringParameter)this[ProjectFields.Header]; }
		}

		public StringParameter Footer
		{
			get { return (StringParameter)this[ProjectFields.Footer]; }
		}

		public BooleanParameter DifferentFirstPage
		{
			get { return (BooleanParameter)this[ProjectFields.DifferentFirstPage]; }
		}

		public StringParameter FirstPageHeader
		{
			get { return (StringParameter)this[ProjectFields.FirstPageHeader]; }
		}

		public StringParameter FirstPageFooter
		{
			get { return (StringParameter)this[ProjectFields.FirstPageFooter]; }
		}

		public BooleanParameter DifferentLastPage
		{
			get { return (BooleanParameter)this[ProjectFields.DifferentLastPage]; }
		}

		public StringParameter LastPageHeader
		{
			get { return (StringParameter)this[ProjectFields.LastPageHeader]; }
		}

		public StringParameter LastPageFooter
		{
			get { return (StringParameter)this[ProjectFields.LastPageFooter]; }
		}

		#endregion

		#region Алгоритм смены состояния

		/// <summary>
		/// Read by ProjectParameters when a task send mode is set.
		/// </summary>
		public BooleanParameter UseDefaultStateChangeAlgorithmParameter
		{
			get { return (BooleanParameter)this[ProjectFields.UseDefaultStateChangeAlgorithm]; }
		}

		#endregion

		#endregion

		#region Связи...

		#region Подсвеченные даты

		/// <summary>
		/// Live collection of the objects linked in the highlighted-dates group.
		/// </summary>
		public ReferenceObjectCollection HighlightedDates
		{
			get { return ToMany[ProjectRelationKeys.HighlightedDates].Objects; }
		}

		#endregion

		#region Макросы

		public CodeMacro AutorunMacro
		{
			// A linked object that is not a CodeMacro reads as null.
			get { return ToOne[ProjectRelationKeys.AutorunMacro].LinkedObject as CodeMacro; }
			set { ToOne[ProjectRelationKeys.AutorunMacro].SetLinkedObject(value); }
		}

		public StringParameter AutorunMacroMethod
		{
			get { return (StringParameter)this[ProjectFields.AutorunMacroMethod]; }
		}

		public StringParameter PrecheckMacroMethod
		{
			get { return (StringParameter)this[ProjectFields.PrecheckMacroMethod]; }
		}
		#endregion

		#region Шаг плана в днях

		public Unit PlanStepUnit
		{
			get
			{
				// When no unit is linked, the getter falls back to a fixed unit from the Units
				// reference, so it is null only if that lookup fails too.
				return
					(ToOne[ProjectRelationKeys.PlanStepUnit].LinkedObject as Unit)
						?? Links.Owner.Reference.Connection.References.Units.Find(
							new Guid("e22cdf3a-1d6e-4974-9279-25f5e9789e2d"));
			}
			set { ToOne[ProjectRelationKeys.PlanStepUnit].SetLinkedObject(value); }
		}

		#endregion

		#endregion

		#region Методы...

		#region Подсвеченные даты

		/// <summary>
		/// Thin wrappers over the generic link methods, both using the highlighted-dates key.
		/// </summary>
		public ReferenceObject AddHighlightedDates(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(ProjectRelationKeys.HighlightedDates, newLinkedObject);
		}

		public bool RemoveHighlightedDates(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(ProjectRelationKeys.HighlightedDates, linkedObject);
		}

		#endregion

		#endregion

		/// <summary>
		/// Parameter container of Project; its only addition is the check on task send mode
		/// changes.
		/// </summary>
		protected sealed class ProjectParameters : ProjectManagementReferenceObjectParameters
		{
			public Project Object
			{
				get { return base.Object as Project; }
			}

			public ProjectParameters(ReferenceObject owner)
				: base(owner)
			{
			}

			protected override bool OnParameterChanging(Parameter p, object newValue)
			{
				// Setting the task send mode to mail tasks or assignments is refused when the
				// default state change algorithm is off; other values and other fields pass
				// through.
				bool sendModeParamNowAllowed = p.ParameterInfo.Guid == ProjectManagementReferenceObject.FieldKeys.TaskSendMode
				                               && !Object.UseDefaultStateChangeAlgorithm;
				// The new value is cast only after the field is known to be TaskSendMode, so
				// values of other fields never reach the cast.
				if (sendModeParamNowAllowed)
				{
					var taskSendMode = (TaskSendMode) newValue;
					sendModeParamNowAllowed = taskSendMode == TaskSendMode.MailTasks
					                          || taskSendMode == TaskSendMode.Assignments;
				}

				// Here the flag is true only when the change must be refused. Example: with the
				// default algorithm off, Assignments throws, while any other send mode goes on to
				// the base check.
				if (sendModeParamNowAllowed)
				{
					// The message is formatted with the project, which gives its name through
					// ToStringBase.
					throw new InvalidOperationException(string.Format(
						SelroLia.DOCs.Resources.ProjectManagement.Messages.DefaultStateChangeAlgorithmNotUsed, Object));
				}

				return base.OnParameterChanging(p, newValue);
			}
		}
	}
}
