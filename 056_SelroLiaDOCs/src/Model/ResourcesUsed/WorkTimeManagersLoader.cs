/*
 * Works out a work-time manager for each non-expendable project resource and records it in the
 * work-time management service under the resource id. It first loads data in bulk. For resources,
 * projects and master objects it clones the reference load settings, adds relations for calendars,
 * calendar changes and their work-time intervals, then calls LoadLinks. Later lookups through the
 * shared reference cache can then find those linked objects. Each resource is then resolved
 * through a fixed chain of fallbacks ending in the default manager. Cancellation is checked
 * between stages and ends the work early; resources already set keep their manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Sql;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.References;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Utils;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class WorkTimeManagersLoader
	{
		private readonly WorkTimeManagementService		_workTimeManagementService;
		private readonly ProjectsService				_projectsService;
		private readonly ResourcesStorage				_resourcesStorage;
		private readonly MasterObjectsService			_masterObjectsService;
		/// <summary>
		/// Used twice: before each LoadLinks call it is passed to
		/// SetStaticReferencesInLoadSettings, and afterwards every calendar and calendar-change
		/// lookup reads linked objects from it.
		/// </summary>
		private readonly ReferencesStorage				_sharedStateReferenceCache;
		private readonly WorkTimeManagerCacheService	_managerCache;

		public WorkTimeManagersLoader( WorkTimeManagementService workTimeManagementService, ProjectsService projectsService, ResourcesStorage resourcesStorage,
			MasterObjectsService masterObjectsService, ReferencesStorage sharedStateReferenceCache, WorkTimeManagerCacheService managerCache )
		{
			_workTimeManagementService = workTimeManagementService;
			_projectsService = projectsService;
			_resourcesStorage = resourcesStorage;
			_masterObjectsService = masterObjectsService;
			_sharedStateReferenceCache = sharedStateReferenceCache;
			_managerCache = managerCache;
		}

		/// <summary>
		/// Raised only by the parameterless LoadWm, after its cancellation check and before any
		/// loading starts.
		/// </summary>
		public event ResourcesManager.ResourcesStartLoadWMEventHandler OnStartLoadWmEvent;

		private void RaiseStartLoadWmEvent()
		{
			OnStartLoadWmEvent?.Invoke( );
		}

		/// <summary>
		/// Runs the full load over every resource and master object currently held by the storage
		/// and master-object service.
		/// </summary>
		internal void LoadWm( CancellationToken token )
		{
			if( token.IsCancellationRequested ) return;

			RaiseStartLoadWmEvent( );

			LoadWm( _resourcesStorage.AllResources, _masterObjectsService.MasterObjects, token );
		}

		/// <summary>
		/// Takes the first resource's Reference as the reference for the whole list, so all
		/// resources are loaded through that one reference's settings and LoadLinks call.
		/// </summary>
		internal void LoadWm( List<ProjectResourcesReferenceObject> resources, List<ReferenceObject> masterObjects, CancellationToken token )
		{
			// Appends loaded ancestors to the given list in place, so the LoadLinks call that
			// follows also covers the parents. Grouping by reference means RecursiveLoad runs once
			// per reference, and Distinct keeps an object from being submitted twice.
			void LoadObjectsParents( List< ReferenceObject > objects )
			{
				foreach( var group in objects.SelectMany( GetMasterObjectsForRecursiveLoad ).Distinct( ).GroupBy( obj => obj.Reference ) )
				{
					var loadedParents = group.Key.RecursiveLoad( group, RelationLoadSettings.RecursiveLoadDirection.Parents, null );
					objects.AddRange( loadedParents );
				}
			}

			if( token.IsCancellationRequested ) return;

			if( resources.Any( ) )
			{
				if( token.IsCancellationRequested ) return;

				var resourcesReference		= resources.First( ).Reference;
				// Relations are added to a clone, not to the reference's own LoadSettings object.
				var resourcesLoadSettings	= resourcesReference.LoadSettings.Clone( );

				// The resource's calendar changes are loaded with their work-time intervals, which
				// the manager needs to build each resource's schedule.
				var resoursesCalendarChangePms	= resourcesLoadSettings.AddRelation( ProjectResourcesReferenceObject.RelationKeys.CalendarChanges );
				if( resoursesCalendarChangePms != null )
				{
					resoursesCalendarChangePms.AddMasterGroupParameters( );
					resoursesCalendarChangePms.AddRelation( WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals ).AddMasterGroupParameters( );
				}

				var workTime	= ( LoadSettings )resourcesLoadSettings.AddRelation( ProjectResourcesReferenceObject.RelationKeys.WorkTimeFundLink );
				workTime.AddMasterGroupParameters( );

				// The work-time fund calendar gets two branches, working times and the
				// calendar-to-working-time link, each with its intervals.
				var wtWorkingTimePms		= workTime.AddRelation( CalendarReferenceObject.LinkedGroups.WorkingTimes );
				if( wtWorkingTimePms != null )
				{
					wtWorkingTimePms.AddMasterGroupParameters( );
					wtWorkingTimePms.AddRelation( WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals ).AddMasterGroupParameters( );
				}

				var wtLinkWorkingTimePms	= workTime.AddRelation( CalendarReferenceObject.LinkedGroups.CalendarLinkToWorkingTime );
				if( wtLinkWorkingTimePms != null )
				{
					wtLinkWorkingTimePms.AddMasterGroupParameters( );
					wtLinkWorkingTimePms.AddRelation( WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals ).AddMasterGroupParameters( );
				}

				if( token.IsCancellationRequested ) return;

				// A new list, so parents added by LoadObjectsParents go into this copy and not
				// into the resources argument.
				var resourcesObj = resources.OfType<ReferenceObject>( ).ToList( );
				LoadObjectsParents( resourcesObj );
				ReferenceCache.SetStaticReferencesInLoadSettings( _sharedStateReferenceCache, resourcesLoadSettings );
				resourcesReference.LoadLinks( resourcesObj, resourcesLoadSettings );
			}

			if( token.IsCancellationRequested ) return;

			var projects = _projectsService.Projects;
			if( projects.Count > 0 )
			{
				var projReference		= projects.First( ).Reference;
				var projectLoadSettings	= projReference.LoadSettings.Clone( );

				// Only the project calendar-changes relation is added here; GetWmFromProject later
				// reads the project calendar through the cache as well.
				var pjPms				= projectLoadSettings.AddRelation( ProjectManagementReferenceObject.RelationKeys.CalendarChanges );
				pjPms?.AddMasterGroupParameters( );

				ReferenceCache.SetStaticReferencesInLoadSettings( _sharedStateReferenceCache, projectLoadSettings );
				projReference.LoadLinks( projects.ToList( ), projectLoadSettings );
			}

			if( token.IsCancellationRequested ) return;

			// Both lists must be non-empty, because the resource types that name the master-object
			// relations come from the resources' reference.
			if( masterObjects.Any( ) && resources.Any( ) )
			{
				var projectResourcesReference = resources.First( ).Reference;
				foreach( var reference in masterObjects.Select( mo => mo.Reference ).Distinct( ) )
				{
					if( token.IsCancellationRequested ) return;

					var masterObjectList = masterObjects.Where( mo => mo.Reference == reference ).ToList( );
					LoadObjectsParents( masterObjectList );

					var masterObjectLoadSettings = reference.LoadSettings.Clone( );

					// Only types with a non-empty ResourceLink count; each one's CalendarLink
					// value is used as a relation id on the master object.
					var types = projectResourcesReference.Classes.AllClasses.OfType<ProjectResourcesType>( ).Where( t => t.Attributes.ResourceLink != null && ( Guid ) t.Attributes.ResourceLink.Value != Guid.Empty );
					foreach( var type in types )
					{
						if( type.Attributes.CalendarLink != null )
						{
							var calendarLinkId = ( Guid ) type.Attributes.CalendarLink.Value;
							var calendarLoadSetting = masterObjectLoadSettings.AddRelation( calendarLinkId );
							if( calendarLoadSetting != null )
							{
								calendarLoadSetting.AddMasterGroupParameters( );
								var calendarForWtPms = calendarLoadSetting.AddRelation( CalendarReferenceObject.LinkedGroups.WorkingTimes );
								if( calendarForWtPms != null )
								{
									calendarForWtPms.AddMasterGroupParameters( );
									calendarForWtPms.AddRelation( WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals ).AddMasterGroupParameters( );
								}
							}

							// Yields null when CalendarChangesLink is missing or its value is not
							// a Guid, so that relation is skipped. This is only reached for types
							// that also have a CalendarLink.
							var calendarChangeSetting = type.Attributes.CalendarChangesLink?.Value is Guid calendarChange ? masterObjectLoadSettings.AddRelation( calendarChange ) : null;
							if( calendarChangeSetting != null )
							{
								calendarChangeSetting.AddMasterGroupParameters( );
								var calendarChangeWtForWtPms = calendarChangeSetting.AddRelation( WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals );
								calendarChangeWtForWtPms?.AddMasterGroupParameters( );
							}
						}
					}

					ReferenceCache.SetStaticReferencesInLoadSettings( _sharedStateReferenceCache, masterObjectLoadSettings );
					reference.LoadLinks( masterObjectList, masterObjectLoadSettings );
				}
			}

			EvaluateWmForResources( resources, token );
		}

		/// <summary>
		/// Returns null when nothing is linked under that id or the linked object is not a
		/// calendar.
		/// </summary>
		private CalendarReferenceObject GetCalendar( ReferenceObject source, Guid calendarLinkGuid )
		{

			return ReferenceCache.GetLinkedObject( _sharedStateReferenceCache, source, calendarLinkGuid ) as CalendarReferenceObject;
		}

		/// <summary>
		/// Highest priority first: changes with priorities 1, 5 and 3 come back in the order 5, 3,
		/// 1.
		/// </summary>
		private IEnumerable< WorkTimeReferenceObject > GetCalendarChanges( ReferenceObject source, Guid calendarChangesLinkGuid )
		{
			return ReferenceCache.GetLinkedObjects( _sharedStateReferenceCache, source, calendarChangesLinkGuid ).OfType< WorkTimeReferenceObject >( ).
				OrderByDescending( wt => wt.Priority.GetInt32( ) );
		}

		private CalendarReferenceObject GetCalendar( ProjectResourcesReferenceObject resource )
		{
			return GetCalendar( resource, ProjectResourcesReferenceObject.RelationKeys.WorkTimeFundLink );
		}

		private IEnumerable< WorkTimeReferenceObject > GetCalendarChanges( ProjectResourcesReferenceObject resource )
		{
			return GetCalendarChanges( resource, ProjectResourcesReferenceObject.RelationKeys.CalendarChanges );
		}

		/// <summary>
		/// Tries the resource's own WorkTimeFundLink calendar first, together with the resource's
		/// own calendar changes. Otherwise CalendarGuid names a relation on the resource's master
		/// object; changes come from there only when CalendarChangesGuid is non-empty. The master
		/// object's parents are not searched here.
		/// </summary>
		private WorkTimeManager GetWmFromStraightLinks( ProjectResourcesReferenceObject resource )
		{
			var calendar = this.GetCalendar( resource );

			if( calendar != null ) return _managerCache.GetManager( calendar, GetCalendarChanges( resource ).ToList( ), resource );

			var calendarGuid = resource.CalendarGuid;
			var calendarChangesGuid = resource.CalendarChangesGuid;

			if( calendarGuid != Guid.Empty )
			{
				var obj = _masterObjectsService.GetMasterObjectByResource( resource );
				if( obj == null ) return null;

				calendar = GetCalendar( obj, calendarGuid );

				if( calendar == null ) return null;

				var calendarChanges = calendarChangesGuid != Guid.Empty ? GetCalendarChanges( obj, calendarChangesGuid ).ToList( ) : new List< WorkTimeReferenceObject >( );
				return _managerCache.GetManager( calendar, calendarChanges, resource );
			}

			return null;
		}

		/// <summary>
		/// Fallback order for each resource: direct links, master object with its ancestors,
		/// resource ancestors, first project, default manager. Set is therefore called for every
		/// non-expendable resource reached before cancellation.
		/// </summary>
		private void EvaluateWmForResources( List< ProjectResourcesReferenceObject > resources, CancellationToken cancellationToken )
		{
			var listOfNonExpendableResources = resources.Where( r => r is NonExpendableResourcesReferenceObject );

			foreach( var resource in listOfNonExpendableResources )
			{
				if( cancellationToken.IsCancellationRequested ) return;

				var workTime = GetWmFromStraightLinks( resource );

				// Reached only when both guids are set; it repeats the master-object lookup but
				// also searches the master object's ancestors.
				if( workTime == null && resource.CalendarGuid != Guid.Empty && resource.CalendarChangesGuid != Guid.Empty )
				{
					workTime = GetWmFromMasterObject( resource );
				}

				if( workTime == null )
				{
					workTime = GetWmFromResourcesLink( resource );
				}

				if( workTime == null )
				{
					workTime = GetWmFromProject( resource );
				}

				if( workTime == null )
				{
					workTime = _workTimeManagementService.DefaultWorkTimeManager;
				}

				_workTimeManagementService.Set( resource.SystemFields.Id, workTime );
			}
		}

		/// <summary>
		/// Changes always start with those linked on the master object itself. When the master
		/// object has no calendar, the ancestor search adds further changes to that same list.
		/// </summary>
		private WorkTimeManager GetWmFromMasterObject( ProjectResourcesReferenceObject resource )
		{
			Guid calendarGuid = resource.CalendarGuid;
			Guid calendarChangesGuid = resource.CalendarChangesGuid;
			ReferenceObject masterObject = _masterObjectsService.GetMasterObjectByResource( resource );

			if( masterObject == null ) return null;

			CalendarReferenceObject calendar = GetCalendar( masterObject, calendarGuid );
			List< WorkTimeReferenceObject > calendarChanges = GetCalendarChanges( masterObject, calendarChangesGuid ).ToList( );
			if( calendar == null )
			{
				LoadCalendarAndChangesFromMasterObject( masterObject.Parents, calendarGuid, calendarChangesGuid, out calendar, calendarChanges );
				if( calendar == null ) return null;
			}

			return _managerCache.GetManager( calendar, calendarChanges, resource );
		}

		/// <summary>
		/// Checks all direct parents before going deeper. A parent contributes its changes only if
		/// it has no calendar, and the first parent that has one ends the search. Example: parents
		/// A and B without calendars add their changes, then the search recurses into A's parents,
		/// then B's.
		/// </summary>
		private void LoadCalendarAndChangesFromMasterObject( ReferenceObjectCollection parents, Guid calendarGuid, Guid calendarChangesGuid, out CalendarReferenceObject calendar, List< WorkTimeReferenceObject > calendarChanges )
		{
			calendar = null;

			if( parents == null ) return;

			foreach( var parent in parents )
			{
				calendar = GetCalendar( parent, calendarGuid );

				if( calendar != null )
				{
					return;
				}
				else
				{
					calendarChanges.AddRange( GetCalendarChanges( parent, calendarChangesGuid ) );
				}
			}

			foreach( var parent in parents )
			{
				// The out parameter is reset to null by each recursive call, so a failed branch
				// leaves calendar null for the next one.
				LoadCalendarAndChangesFromMasterObject( parent.Parents, calendarGuid, calendarChangesGuid, out calendar, calendarChanges );
				if( calendar != null ) return;
			}
		}

		/// <summary>
		/// Uses the first Project in the service no matter which resource is asked for, so every
		/// resource that falls through to here gets the same project calendar.
		/// </summary>
		private WorkTimeManager GetWmFromProject( ProjectResourcesReferenceObject resource )
		{
			var project = _projectsService.Projects.OfType<Project>( ).FirstOrDefault( );
			if( project == null ) return null;

			var calendar = this.GetCalendar( project, ProjectManagementReferenceObject.RelationKeys.Calendar );
			var calendarChanges = GetCalendarChanges( project, ProjectManagementReferenceObject.RelationKeys.CalendarChanges ).ToList( );

			return calendar != null ? _managerCache.GetManager( calendar, calendarChanges, resource ) : null;
		}

		private WorkTimeManager GetWmFromResourcesLink( ProjectResourcesReferenceObject resource )
		{
			var calendar = this.GetCalendar( resource );
			var calendarChanges = new List< WorkTimeReferenceObject >( this.GetCalendarChanges( resource ) );

			if( calendar == null )
			{
				// Parents must be loaded before walking them, since this runs after the bulk load
				// and may reach ancestors it did not cover.
				resource.Parents.RecursiveLoad( false, null );
				LoadCalendarAndChangesFromResource( resource.Parents, out calendar, calendarChanges );
			}

			return calendar != null ? _managerCache.GetManager( calendar, calendarChanges, resource ) : null;
		}

		/// <summary>
		/// Unlike the master-object search, each parent's changes are added before its calendar is
		/// checked, so the parent that supplies the calendar also contributes its changes. At each
		/// level only project-resource parents are inspected, but the recursion goes through all
		/// parents.
		/// </summary>
		private void LoadCalendarAndChangesFromResource( ReferenceObjectCollection parents, out CalendarReferenceObject calendar, List< WorkTimeReferenceObject > calendarChanges )
		{
			calendar = null;

			if( parents == null ) return;

			foreach( var parent in parents.OfType<ProjectResourcesReferenceObject>( ) )
			{
				calendarChanges.AddRange( this.GetCalendarChanges( parent ) );
				calendar = this.GetCalendar( parent );
				if( calendar != null )
				{
					return;
				}
			}

			foreach( var parent in parents )
			{
				LoadCalendarAndChangesFromResource( parent.Parents, out calendar, calendarChanges );
				if( calendar != null ) return;
			}
		}

		/// <summary>
		/// Yields obj when it or any ancestor does not have its parents loaded, and yields nothing
		/// when the whole ancestor chain is loaded. It is yielded once for each such ancestor; the
		/// Distinct in LoadObjectsParents removes the repeats.
		/// </summary>
		internal static IEnumerable< ReferenceObject > GetMasterObjectsForRecursiveLoad( ReferenceObject obj )
		{
			if( !obj.IsParentLoaded )
			{
				yield return obj;
				yield break;
			}

			if( obj.Parents == null ) yield break;

			// Walks ancestors depth-first with an explicit stack instead of recursion.
			var stack = new Stack< ReferenceObject >( obj.Parents );

			while( stack.Count > 0 )
			{
				var p = stack.Pop( );

				if( !p.IsParentLoaded )
				{
					yield return obj;
					continue;
				}

				if( p.Parents != null )
				{
					foreach( var mr in p.Parents )
					{
						stack.Push( mr );
					}
				}
			}
		}
	}
}
