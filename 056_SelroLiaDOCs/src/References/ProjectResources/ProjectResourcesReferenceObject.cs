/*
 * Represents one project resource record and adds caching and change tracking on top of the base
 * reference object. The calendar, calendar changes and work-time manager are worked out lazily.
 * Non-expendable resources take them from the resources manager, and expendable ones from a
 * default manager or the global calendar. ResetCache clears these values. During an edit,
 * OnBeginChanges snapshots the calendar state, and OnApplyingChanges or OnSave compare that
 * snapshot with the current state to decide whether resource usages are rescheduled on a
 * background task. Saves, deletes and restores raise a resource-changed event on the owning
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.CommodityMaterialUnits;
using SelroLia.DOCs.References.OptionsUnits;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;
using Task = System.Threading.Tasks.Task;

namespace SelroLia.DOCs.References.ProjectResources
{
	public class ProjectResourcesReferenceObject : SpecialReferenceObject<ProjectResourcesReference>
	{
		/// <summary>
		/// Guids of parameters read through the indexer, such as Name.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "80bdc7d9-4df0-48f1-850e-eccb96e9d9ec" );
			public static readonly Guid ShortName = new Guid( "5b911e0b-415b-4e0f-80bd-fda245a8d167" );
		}

		/// <summary>
		/// Guids of the links behind the link properties and the Add/Remove methods; ResourcesLink
		/// is also the first step of the relation tree built in GetProjectsIDs.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid WorkTimeFundLink = new Guid( "e6f05f52-a091-4bb7-b0fa-e6609fa9f2af" );
			public static readonly Guid ResourcesLink = new Guid( "7f882c52-bfae-4a93-a7a7-9f548215898f" );
			public static readonly Guid UnitsLink = new Guid( "d2f795b3-cf30-403b-9888-0bed4853d785" );
			public static readonly Guid CalendarChanges = new Guid("eb9dcd48-7f57-4853-b7fb-e9151176b855");
		}

		/// <summary>
		/// Maps a resource's own object Id to its master resource. It is static, so every instance
		/// shares it, and it is guarded by Lock. The first entry stored for an Id is kept and later
		/// ones are ignored.
		/// </summary>
		private static readonly Dictionary<int, ReferenceObject> MrDictionary = new Dictionary<int, ReferenceObject>();
		/// <summary>
		/// Cache of resources by object Id, read by GetLoadedResource.
		/// </summary>
		private static readonly Dictionary<int, ProjectResourcesReferenceObject> LoadedObjects = new Dictionary<int, ProjectResourcesReferenceObject>();
		private static readonly object Lock = new object();

		internal ProjectResourcesReferenceObject( ProjectResourcesReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// The cast class supplies the link Guids and the expendable and non-expendable checks used
		/// throughout this type.
		/// </summary>
		public ProjectResourcesType Class
		{
			get
			{
				return (ProjectResourcesType)base.Class;
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		public ReferenceObject WorkTimeFundLink
		{
			get
			{
				return GetObject(RelationKeys.WorkTimeFundLink);
			}
			set
			{
				SetLinkedObject(RelationKeys.WorkTimeFundLink, value);
			}
		}

		public ReferenceObjectCollection ResourcesLink
		{
			get
			{
				// Objects of the to-many link; AddResourcesLink and RemoveResourcesLink change
				// this same link.
				return Links.ToMany[RelationKeys.ResourcesLink].Objects;
			}
		}

		public ReferenceObjectCollection CalendarChanges
		{
			get
			{
				return Links.ToMany[RelationKeys.CalendarChanges].Objects;
			}
		}

		public ReferenceObject UnitsLink
		{
			get
			{
				return GetObject(RelationKeys.UnitsLink);
			}
			set
			{
				SetLinkedObject(RelationKeys.UnitsLink, value);
			}
		}

		public ReferenceObject AddResourcesLink(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.ResourcesLink, newLinkedObject);
		}

		public bool RemoveResourcesLink(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.ResourcesLink, linkedObject);
		}

		public ReferenceObject AddCalendarChanges(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.CalendarChanges, newLinkedObject);
		}

		public bool RemoveCalendarChanges(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.CalendarChanges, linkedObject);
		}

		public ReferenceInfo ResourcesInfo
		{
			get
			{
				// Looked up once through the global server connection, then reused by this
				// instance.
				if (_resourcesInfo == null)
				{
					ReferenceCatalog referenceCatalog = ServerGateway.Connection.ReferenceCatalog;
					_resourcesInfo = referenceCatalog.Find(ProjectResourcesReference.ReferenceId);
					return _resourcesInfo;
				}
				return _resourcesInfo;
			}
		}

		public Guid ResourceGuid
		{
			get
			{
				// The class attribute is read only once. When it is absent the cached value stays
				// Guid.Empty, and later calls return that without checking again.
				if (_resourceGuidEvaluated)
					return _resourceGuid;

				if (Class.Attributes.ResourceLink != null)
					_resourceGuid = (Guid)Class.Attributes.ResourceLink.Value;

				_resourceGuidEvaluated = true;
				
				return _resourceGuid;
			}
		}

		public Guid CalendarGuid
		{ 
			get
			{
				// Same read-once pattern as ResourceGuid, for the calendar link attribute.
				if (_calendarGuidEvaluated)
					return _calendarGuid;

				if (Class.Attributes.CalendarLink != null)
					_calendarGuid = (Guid)Class.Attributes.CalendarLink.Value;

				_calendarGuidEvaluated = true;

				return _calendarGuid;
			}
		}

		public Guid CalendarChangesGuid
		{ 
			get
			{
				// Same read-once pattern, for the calendar-changes link attribute.
				if (!_calendarChangesGuidEvaluated)
				{
					if (Class.Attributes.CalendarChangesLink != null)
						_calendarChangesGuid = (Guid)Class.Attributes.CalendarChangesLink.Value;
					_calendarChangesGuidEvaluated = true;
				}

				return _calendarChangesGuid;
			}
		}

		public ReferenceObject MasterResource
		{ 
			get
			{
				if (_masterResourceEvaluated) //Если определили ранее, то просто выдаем
					return _masterResource;

				// When ResourceGuid is Guid.Empty nothing is marked as evaluated, so every call
				// repeats this check and returns null.
				if (_masterResource == null && ResourceGuid != Guid.Empty)
				{
					//Определяем был только первый раз - иначе, если объекта не было - повторно каждый раз определяем
					_masterResourceEvaluated = true;

					// The shared cache is keyed by this resource's Id, so a master stored earlier
					// by any instance with the same Id is reused instead of following the link
					// again.
					if (GetMasterResourceFromDictionary(SystemFields.Id, out _masterResource))
						return _masterResource;

					// Follows the to-one link named by the class attribute, and stores the result
					// in the shared cache under this resource's Id even when it is null.
					_masterResource = Links.ToOne[ResourceGuid].LinkedObject;
					AddToMrDictionary(_masterResource);
				}
				return _masterResource;
			}
		}
        
		public CalendarReferenceObject Calendar
		{
			get
			{
				// Evaluation runs once. After that the flag stops it even if the calendar came out
				// null, until ResetCache clears the flag.
				if (_calendar == null && !_isEvaluatedWM)
				{
					EvaluateWorkTimeManager();
					_isEvaluatedWM = true;
				}

				return _calendar;
			}
		}

		public IEnumerable<WorkTimeReferenceObject> ResourceCalendarChanges
		{
			get
			{
				// Shares the flag with Calendar, so one evaluation fills both values.
				if (_calendarChanges == null && !_isEvaluatedWM)
				{
					EvaluateWorkTimeManager();
					_isEvaluatedWM = true;
				}

				return _calendarChanges;
			}
		}

		public WorkTimeManager WorkTimeManager
		{
			get
			{
				// The lock keeps concurrent callers from evaluating at the same time. This getter
				// does not set the flag, so it evaluates again whenever the flag is clear;
				// Calendar and ResourceCalendarChanges set the flag and ResetCache clears it.
				lock (_workTimeManagerLock)
				{
					if (_workTimeManager == null || !_isEvaluatedWM)
					{
						EvaluateWorkTimeManager();
					}
				}
				return _workTimeManager;
			}
		}

		public ResourcesManager ResourceManager
		{
			get
			{
				// Created on first use for this resource, with Guid.Empty as the second argument.
				// Assigning null through the setter makes the next read create a new one.
				return _resourceManager ?? (_resourceManager = ResourcesManager.GetResourcesManager(this, Guid.Empty));
			}
			set
			{
				_resourceManager = value;
			}
		}

		/// <summary>
		/// Clears only the work-time data, so the next read of Calendar, ResourceCalendarChanges or
		/// WorkTimeManager evaluates again. The resources manager, master resource and link Guids
		/// stay cached.
		/// </summary>
		public void ResetCache()
		{
			_calendar = null;
			_calendarChanges = null;
			_workTimeManager = null;
			_isEvaluatedWM = false;
		}

		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			base.OnLinkChanged( link, addedObject, removedObject );

			// When the class defines a MainLinkGuid attribute, every link change copies the text
			// of the object on that to-one link into Name. An empty attribute or an unset link
			// leaves Name unchanged.
			if (Class.Attributes.TryGetAttribute("MainLinkGuid", out ClassObjectAttribute mainLinkAttr))
			{
				string guidStr = mainLinkAttr.Value as string;
				if (string.IsNullOrEmpty(guidStr))
					return;

				Guid linkGuid = new Guid(guidStr);

				ReferenceObject mainObj = Links.ToOne[linkGuid].LinkedObject;
				if (mainObj == null)
					return;

				this[FieldKeys.Name].Value = mainObj.ToString();
			}
		}
		
		protected override void OnDelete()
		{
			base.OnDelete();
			// Subscribers are told the object is deleted both when it is removed and when it only
			// moved to the recycle bin.
			Reference.RaiseResourceChanged(
				new ProjectResourcesReferenceObjectChangedArgs()
				{
					Resource = this,
					IsDeleted = IsDeleted || IsInRecycleBin
				});
		}

		protected override void OnRestore()
		{
			base.OnRestore();
			// A restored object is reported as both added and modified.
			Reference.RaiseResourceChanged(
				new ProjectResourcesReferenceObjectChangedArgs()
				{
					Resource = this,
					IsAdded = true,
					IsModified = true
				});
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
            
			// An existing non-expendable resource gets its usages rescheduled when its calendar or
			// calendar changes differ from the snapshot taken in OnBeginChanges.
			if (!isAdded && Class.IsNonExpendableResourcesReference && NeedToReloadWm())
			{
				RecalcResourceUsages();
			}
			
			// The event and the clearing of predefined resource services happen only for new or
			// changed objects. The flag is then reset for the next edit.
			if (isAdded || _isModified)
			{
				Reference.RaiseResourceChanged(
				   new ProjectResourcesReferenceObjectChangedArgs()
				   {
					   Resource = this,
					   IsAdded = isAdded,
					   IsModified = _isModified,
				   });

				PredefinedResourcesServiceFactory.ClearAllPredefinedResourcesService();
			}

			_isModified = false;
		}

		private bool NeedToReloadWm()
		{
			// Uses Guid.Empty and DateTime.MinValue when there is no calendar, the same defaults
			// SetCurrentCalendarState stores, so two calendar-less states compare equal.
			var currentCalendarState = new {
					Guid = Calendar?.SystemFields.Guid ?? Guid.Empty,
					Date = Calendar?.SystemFields.EditDate ?? DateTime.MinValue
				};

			// Example: a snapshot holding two calendar changes, compared with three linked now,
			// returns true here without looking at any dates.
			if (_previousCalendarState.Item1 != currentCalendarState.Guid
				|| _previousCalendarState.Item2 != currentCalendarState.Date
				|| CalendarChanges.GetCount() != _previousCalendarChangesState.Count)
			{
				return true;
			}

			// With equal counts, each current change must be in the snapshot with the same edit
			// date, so a replaced or edited change returns true.
			foreach (var item in CalendarChanges)
			{
				if (!_previousCalendarChangesState.TryGetValue(item.SystemFields.Guid, out DateTime calendarChangeDate)
					|| calendarChangeDate != item.SystemFields.EditDate)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True from OnBeginChanges to the end of OnSave when the object was new or had changes.
		/// </summary>
		private bool _isModified = false;

		private void RecalcResourceUsages()
		{
			// The manager is reloaded first so that the usages taken for this resource reflect
			// current data.
			ResourceManager?.Reload(false, CancellationToken.None);
			var rus = ResourceManager?.GetRUforResourceOnly(this).OfType<NonExpendableResourcesUsedReferenceObject>().ToArray();
			
			if (!rus.Any())
				return;
			
			//async
			Task.Factory.StartNew(() =>
			{
				// Runs on a background task, so the save returns before usages are recalculated.
				// Each usage gets this resource's manager. A usage with no selected group
				// recalculates its own end time. A grouped usage reloads its project's manager and
				// reorders that project's usages, but only when the project has usages for that
				// group in the current planning category.
				foreach (NonExpendableResourcesUsedReferenceObject ru in rus)
				{
					ru.SetResourcesManager(ResourceManager);
					var selectedResourceGroup = ru.GroupUsed.GetGuid();

					if (selectedResourceGroup == Guid.Empty)
					{
						ru.Modify(x => x.RecalcEndTime());
					}
					else
					{
						PlanningCategory planCategory = PlanningCategoriesHelper.GetPlanCategory(Reference.Connection, Reference.FindStorageInReference());

						var groupUsedMatches = ru.Project?.GetGroupUsedGroupUsedResourceUsages(selectedResourceGroup, planCategory).Any();
						if (groupUsedMatches == true)
						{
							ru.Project?.ResourcesManager?.Reload(false, CancellationToken.None);
							ru.Project?.CorrectResourceUsagesOrder(ru, false, true);
						}
					}
				}
			});
		}
        
		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);
			// Marks the object as modified. For non-expendable resources it also snapshots the
			// calendar state that NeedToReloadWm later compares against.
			_isModified = true;
			if (Class.IsNonExpendableResourcesReference)
			{
				SetCurrentCalendarState();
			}
		}

		private void SetCurrentCalendarState()
		{
			_previousCalendarState = 
				(Calendar?.SystemFields.Guid ?? Guid.Empty, Calendar?.SystemFields.EditDate ?? DateTime.MinValue);
			// The snapshot holds one edit date per calendar change, keyed by that change's Guid.
			_previousCalendarChangesState = CalendarChanges.ToDictionary(x => x.SystemFields.Guid, y => y.SystemFields.EditDate);
		}

		protected override bool OnApplyingChanges( bool endChanges )
		{
			if (endChanges)
			{
				// When the edit ends, the flag records whether anything changed. If nothing
				// changed on an existing non-expendable resource, the calendar comparison still
				// runs here, so an edit to the linked calendar alone still triggers rescheduling.
				_isModified = IsChanged;
				
				if (!IsChanged && !IsAdded && Class.IsNonExpendableResourcesReference && NeedToReloadWm())
				{
					RecalcResourceUsages();
				}
			}
			return base.OnApplyingChanges(endChanges);
		}

		#region Work time fields & properties

		private ReferenceInfo _resourcesInfo;

		private Guid _resourceGuid = Guid.Empty;
		private bool _resourceGuidEvaluated = false;

		private Guid _calendarGuid = Guid.Empty;
		private bool _calendarGuidEvaluated = false;

		private Guid _calendarChangesGuid = Guid.Empty;
		private bool _calendarChangesGuidEvaluated = false;

		private ReferenceObject _masterResource;
		private bool _masterResourceEvaluated = false;

		private bool _isEvaluatedWM = false;
		private CalendarReferenceObject _calendar;
		private IEnumerable<WorkTimeReferenceObject> _calendarChanges;
		private WorkTimeManager _workTimeManager;
		private readonly object _workTimeManagerLock = new object();
		private ResourcesManager _resourceManager;
		private List<int> _projectsId;
		private (Guid, DateTime) _previousCalendarState;
		private Dictionary<Guid, DateTime> _previousCalendarChangesState;

		private static bool GetMasterResourceFromDictionary(int id, out ReferenceObject master)
		{
			if (MrDictionary == null)
			{
				master = null;
				return false;
			}

			lock (Lock)
			{
				return MrDictionary.TryGetValue(id, out master);
			}
		}


		private void AddToMrDictionary(ReferenceObject masterResource)
		{
			lock (Lock)
			{
				if (!MrDictionary.ContainsKey(SystemFields.Id))
				{
					MrDictionary.Add(SystemFields.Id, masterResource);
				}
			}
		}


		private void EvaluateWorkTimeManager()
		{
			// Expendable resources use the default manager of an already assigned resources
			// manager, or otherwise one built from the global calendar. Reading the field rather
			// than ResourceManager means no resources manager is created here. Their calendar
			// changes stay null.
			if (this is ExpendableResourcesReferenceObject)
			{
				_workTimeManager = _resourceManager?.DefaultWorkTimeManager ?? GetDefaultWM();
			}
			else
			{
				// Non-expendable resources take the calendar, calendar changes and manager from
				// the loaded resources manager.
				ResourceManager.MakeLoaded(false, CancellationToken.None);
				_calendar = ResourceManager.GetCalendarForResource(this);
				_calendarChanges = ResourceManager.GetCalendarChangesForResource(this);
				_workTimeManager = ResourceManager.GetWMByResource(this);
			}
		}

		private WorkTimeManager GetDefaultWM()
		{
			// Also fills _calendar, so Calendar returns the global calendar for expendable
			// resources that fall back to this path.
			_calendar = Reference.Connection.References.GlobalParameters.GlobalCalendar;
			ICollection<WorkTimeReferenceObject> workingTimes = _calendar.WorkingTimes;
			// The manager reads the working times through a delegate over the collection captured
			// here.
			WorkTimeManager workTimeManager = new XWorkTimeManager(() => workingTimes, null, null, null);
			return workTimeManager;
		}

		#endregion

		/// <summary>
		/// Gets unit in resource, which corresponds standard unit, otherwise gets resource's base unit.
		/// </summary>
		/// <param name="standartUnit">standard unit</param>
		/// <returns>resource's unit</returns>
		public OptionsUnitsReferenceObject GetUnitByStandartUnit(Unit standartUnit)
		{
			if (standartUnit == null)
			{
				return null;
			}

			// Returns null when the units link is not a commodity-material units object, before
			// any matching is tried.
			CommodityMaterialUnitsReferenceObject commResUnitsObj = UnitsLink as CommodityMaterialUnitsReferenceObject;
			if (commResUnitsObj == null)
			{
				return null;
			}

			// Matches on the standard unit's Guid, and the first matching unit wins.
			OptionsUnitsReferenceObject unit = commResUnitsObj.UnitsCollection.OfType<OptionsUnitsReferenceObject>().
				FirstOrDefault(
				u => u.StandartUnitLink != null && u.StandartUnitLink.SystemFields.Guid == standartUnit.SystemFields.Guid);

			return unit ?? commResUnitsObj.GetBaseUnit();
		}

		/// <summary>
		/// Gets cached resource by id
		/// </summary>
		/// <param name="id">resource's id</param>
		/// <returns>cached resource by id if it exists, otherwise null</returns>
		internal static ProjectResourcesReferenceObject GetLoadedResource(int id)
		{
			ProjectResourcesReferenceObject resource;
			if (!LoadedObjects.TryGetValue(id, out resource))
			{
				return null;
			}
			return resource;
		}

		public List<int> GetProjectsIDs()
		{
			// Computed once per instance. Later calls return the same list instance.
			if (_projectsId != null)
			{
				return _projectsId;
			}

			// Starting from this resource, loads the ResourcesLink relation, then below it the
			// project-element links of each resource usage, plus master group parameters.
			var settings = Reference.LoadSettings.Clone();
			settings
				.AddRelation(RelationKeys.ResourcesLink)
				.AddRelation(ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks)
				.AddMasterGroupParameters();
			var tree = new RelationTree(this);
			tree.Fill(settings);
			var resourcesTreeRelation = tree.Relations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == RelationKeys.ResourcesLink);
			// If either relation is absent, an empty list is returned without caching it, so the
			// next call queries again.
			if (resourcesTreeRelation == null)
			{
				return _projectsId ?? new List<int>();
			}

			var resUsedTreeRelation = resourcesTreeRelation.SlaveRelations
				.FirstOrDefault(r => r.LoadSettings.Relation.Guid == ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks);
			if (resUsedTreeRelation == null)
			{
				return _projectsId ?? new List<int>();
			}

			var objects = resUsedTreeRelation.Objects.ToList();
			if (objects.Count > 0)
			{
				// Loads master relations for all found objects in one call, before the Parent
				// chains are walked.
				objects[0].Reference
					.RecursiveLoad( objects, RelationLoadSettings.RecursiveLoadDirection.MasterRelations, null );

				var objectParents = new List<ReferenceObject>();
				foreach (var obj in objects)
				{
					// Every ancestor is added, so a project anywhere above a project element is
					// found.
					var parents = GetParents(obj);
					if (parents.Count > 0)
					{
						objectParents.AddRange(parents);
					}
				}

				if (objectParents.Count > 0)
				{
					objects.AddRange(objectParents);
				}
				
			}

			// Only Project objects are kept, each Id once. An empty result is cached as well.
			_projectsId = objects
				.OfType<Project>()
				.Select(p => p.SystemFields.Id)
				.Distinct()
				.ToList();

			return _projectsId;
		}

		private static List<ReferenceObject> GetParents(ReferenceObject referenceObject)
		{
			// Walks Parent links upward, nearest ancestor first; a null input gives an empty list.
			var parents = new List<ReferenceObject>();
			if (referenceObject == null)
			{
				return parents;
			}

			var p = referenceObject.Parent;
			while (p != null)
			{
				parents.Add(p);
				p = p.Parent;
			}

			return parents;
		}

		/// <summary>
		/// Returns false when Parents is null or holds at most one object.
		/// </summary>
		internal bool HasAmbiguousGroup()
		{
			//если у ресурса более 1 родителя, то это проектная группа
			return Parents != null && Parents.Count() > 1;
		}
	}
}
