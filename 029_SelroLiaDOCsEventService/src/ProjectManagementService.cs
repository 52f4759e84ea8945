/*
 * Runs a timed schedule that picks which project elements should start automatically and then runs
 * their autorun macros when their start dates arrive. WorkerThread reloads the project and
 * dependency data on each pass, ProcessReference builds an ordered list of ready elements, and
 * that list replaces the shared queue under _syncLock. ActionThread, started once from
 * WorkerThread on the thread pool, takes due elements from that queue and sleeps until the next
 * start date or one interval. Two events link the threads: one wakes the planner early and the
 * other wakes the runner after a new queue is published or when the service stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.EventService
{
	internal class ProjectManagementService : TaskService, IDisposable
	{
		private readonly AutoResetEvent _processWaitEvent = new AutoResetEvent( false );
		private readonly AutoResetEvent _actionWaitEvent = new AutoResetEvent( false );

		/// <summary>
		/// Set once in WorkerThread before ActionThread is queued; it is both the poll interval and
		/// the look-ahead window for start dates.
		/// </summary>
		private TimeSpan _waitTime;
		private bool _stopped;

		private const int RootLevel = 0;
		/// <summary>
		/// Shared by both threads and only read or replaced inside _syncLock; each planning pass
		/// swaps in a whole new queue and drops any items still pending.
		/// </summary>
		private Queue<ProjectElement> _queue = new Queue<ProjectElement>();
		/// <summary>
		/// Maps an element's Guid to its nearest autorun root; null values are stored too, so
		/// elements with no such root are not walked again in the same pass.
		/// </summary>
		private readonly Dictionary<Guid, ProjectElement> _autorunTreeCache = new Dictionary<Guid, ProjectElement>();

		private readonly object _syncLock = new object();

		public ProjectManagementService( EventServerService owner )
			: base( owner )
		{

		}

		public override void WorkerThread()
		{
			var config = EventServerService.Config;
			// Example: DelayMinutes 15 gives a 15-minute interval; a missing config or a value of
			// 0 or less gives one hour.
			_waitTime = config is { DelayMinutes: > 0 } ? TimeSpan.FromMinutes( config.DelayMinutes ) : TimeSpan.FromHours( 1 );
			ThreadPool.QueueUserWorkItem( ActionThread );

			while ( !_stopped )
			{
				try
				{
					// A failed connection skips the pass and waits a full interval; any exception
					// is logged and the loop keeps running.
					if ( Connect() )
					{
						var pmReferenceInfo = ServerGateway.Connection.ReferenceCatalog.Find( ProjectManagementReference.ReferenceId );
						if ( pmReferenceInfo != null && pmReferenceInfo.ActivityStatus == GroupActivityStatus.Normal )
						{
							var dpReferenceInfo = ServerGateway.Connection.ReferenceCatalog.Find( DependenciesReference.ReferenceId );
							if ( dpReferenceInfo is { ActivityStatus: GroupActivityStatus.Normal } )
							{
								// Both references must be found and in Normal status, or the pass
								// does nothing.
								ProcessReference( pmReferenceInfo.CreateReference(), dpReferenceInfo.CreateReference() );
							}
							else
							{
								EventServerService.NLog.Info( $"[{nameof( ProjectManagementService )}] failed, reason: DependenciesReference not found." );
							}
						}
					}
				}
				catch ( Exception ex )
				{
					EventServerService.NLog.Error( ex, ex.Message );
				}

				// Waits for the interval or until an update or stop request sets the event; a stop
				// that came during the pass ends the loop at once (the service's events are disposed
				// once it is stopped).
				if ( !_stopped )
					_processWaitEvent.WaitOne( _waitTime );
			}
		}

		public override void StopWorkerThread()
		{
			// Both events are set so that each loop wakes from its wait, sees the flag and exits.
			_stopped = true;
			_processWaitEvent.Set();
			_actionWaitEvent.Set();
		}

		private void ProcessReference( Reference pmReference, Reference dpReference )
		{
			var startDateParameter = pmReference.ParameterGroup.OneToOneParameters.Find( ProjectManagementReferenceObject.FieldKeys.StartDate );
			var stateParameter = pmReference.ParameterGroup.OneToOneParameters.Find( ProjectManagementReferenceObject.FieldKeys.State );
			var prevElementParameter = pmReference.ParameterGroup.OneToOneParameters.Find( ProjectManagementReferenceObject.FieldKeys.ActualElementId );

			using ( var filter = new Filter( pmReference.ParameterGroup ) )
			{
				// The terms test for an empty actual element id, Executing state, and for Planning
				// elements with Enabled or Precheck autorun whose start date falls within one
				// interval from now.
				filter.Terms.AddTerm( prevElementParameter, ComparisonOperator.Equal, Guid.Empty );

				var group = filter.Terms.AddGroup( LogicalOperator.And );
				group.AddTerm( stateParameter, ComparisonOperator.Equal, ( int )ProjectElementState.Executing );

				var subGroup = group.AddGroup( LogicalOperator.Or );
				subGroup.AddTerm( stateParameter, ComparisonOperator.Equal, ( int )ProjectElementState.Planning );
				subGroup.AddTerm( pmReference.ParameterGroup.OneToOneParameters.Find( ProjectManagementReferenceObject.FieldKeys.Autorun ), ComparisonOperator.IsOneOf, new[] { AutorunType.Enabled, AutorunType.Precheck } );
				subGroup.AddTerm( startDateParameter, ComparisonOperator.LessThanOrEqual, DateTime.Now.Add( _waitTime ) );

				// Autorun and both macro methods are loaded because IsAutorunEnabled,
				// IsPrecheckCompleted and ActionThread read them later.
				pmReference.LoadSettings.AddParameters( ProjectManagementReferenceObject.FieldKeys.Autorun );
				pmReference.LoadSettings.AddParameters( Project.ProjectFields.PrecheckMacroMethod );
				pmReference.LoadSettings.AddParameters( Project.ProjectFields.AutorunMacroMethod );

				pmReference.LoadSettings.AddSortField( startDateParameter, SortOrder.Ascending );

				var tree = new List<TreeNode>();

				var projects = pmReference.Find( filter ).OfType<Project>().Where( p => p.Parent == null );
				// Only top-level projects seed the recursive load, and they are put first so that
				// the dependency query and the sort see them with their descendants.
				var allProjectElements = pmReference.RecursiveLoad( projects, RelationLoadSettings.RecursiveLoadDirection.Backward );
				allProjectElements.InsertRange( 0, projects );

				// Зависимости задач активных проектов.
				IEnumerable<IDependency> taskDependencies = GetElementDependencies( dpReference, allProjectElements.Select( x => x.Guid ) );
				IEnumerable<ProjectElement> plannedNonCompletedProjectElements = GetSortedProjectElements( allProjectElements.OfType<ProjectElement>(), taskDependencies );

				// The cache is cleared so that autorun roots reflect the data just loaded.
				_autorunTreeCache.Clear();
				foreach ( var element in plannedNonCompletedProjectElements )
				{
					// Root elements are queued by their own autorun setting. Child elements are
					// queued only when their parent is executing, or when the parent was queued
					// earlier in this same sorted walk.
					int level = GetLevel( element );
					if ( level == RootLevel )
					{
						if ( IsAutorunEnabled( element ) && element.State == ProjectElementState.Planning )
						{
							tree.Add( new TreeNode( element, element.StartDate, level ) );
						}
					}
					else if ( element.Parent is { } parent )
					{
						// A parent counts as queued only if the walk reached it first, so the
						// order from GetSortedProjectElements decides whether a child can follow
						// its parent in one pass.
						if ( parent.State == ProjectElementState.Executing || tree.Any( x => x.Element.Guid == parent.Guid ) )
						{
							IEnumerable<IDependency> elementTaskDependencies = taskDependencies.Where( d => d.SlaveTask == element.Guid );
							if ( element.State == ProjectElementState.Planning
								 && IsPrecheckCompleted( element, GetRootAutorunElement( element ), elementTaskDependencies, tree ) )
							{
								tree.Add( new TreeNode( element, element.StartDate, level ) );
							}
						}
					}
				}

				// Orders by start date, then by depth. Example: two nodes due at 09:00 with levels
				// 0 and 2 give a root before a grandchild.
				tree.Sort( ( x, y ) =>
				{
					var diff = x.Date - y.Date;
					if ( diff.Ticks < 0 )
						return -1;
					if ( diff.Ticks > 0 )
						return 1;
					return x.Level - y.Level;
				} );

				lock ( _syncLock )
				{
					_queue = new Queue<ProjectElement>( tree.Select( e => e.Element ) );
				}
				// The runner is woken only when there is something to run; an empty queue still
				// replaces the old one.
				if ( tree.Count > 0 )
				{
					_actionWaitEvent.Set();
				}
			}
		}

		/// <summary>
		/// Определяет уровень вложенности элемента проекта относительно корня.
		/// </summary>
		/// <param name="element">Элемент проекта.</param>
		/// <returns>Уровень вложенности элемента проекта.</returns>
		private static int GetLevel( ProjectElement element )
		{
			int count = 0;
			for ( var parent = element.Parent; parent != null; parent = parent.Parent )
				count++;
			return count;
		}

		/// <summary>
		/// Проверяет можно ли запустить автозапуск на указанном элементе.
		/// </summary>
		/// <param name="element">Элемент проекта.</param>
		/// <returns>true - можно запустить, иначе false.</returns>
		private static bool IsAutorunEnabled( ProjectElement element )
		{
			// An Inherited value walks up the parent chain until it finds Enabled or Precheck
			// (true), or any other value or a missing parent (false).
			return element.Autorun switch
			{
				AutorunType.Enabled or AutorunType.Precheck => true,
				AutorunType.Inherited => element.Parent != null && IsAutorunEnabled( element.Parent ),
				_ => false
			};
		}

		private ProjectElement GetRootAutorunElement( ProjectElement element )
		{
			if ( _autorunTreeCache.TryGetValue( element.Guid, out ProjectElement rootAutorunElement ) )
				return rootAutorunElement;

			// Same walk as IsAutorunEnabled, but it returns the element that owns the setting, so
			// that the precheck uses that element's project.
			rootAutorunElement = element.Autorun switch
			{
				AutorunType.Enabled or AutorunType.Precheck => element,
				AutorunType.Inherited => ( element.Parent != null ? GetRootAutorunElement( element.Parent ) : null ),
				_ => null
			};
			_autorunTreeCache[element.Guid] = rootAutorunElement;
			return rootAutorunElement;
		}

		private static IEnumerable<ProjectElement> GetSortedProjectElements( IEnumerable<ProjectElement> elements, IEnumerable<IDependency> dependencies )
		{
			// Получаем ноды с зависимоситями и без для дальнейшей сортировки.
			var dependencyNodesIds = dependencies.SelectMany( r => new[] { r.MasterTask, r.SlaveTask } ).ToHashSet();

			var withDependencyNodes = new List<ProjectElement>();
			var withoutDependencyNodes = new List<ProjectElement>();

			var nodes = new Dictionary<Guid, ProjectElement>();
			foreach ( var node in elements )
			{
				if ( dependencyNodesIds.Contains( node.Guid ) )
				{
					nodes.Add( node.Guid, node );
					withDependencyNodes.Add( node );
				}
				else
				{
					withoutDependencyNodes.Add( node );
				}
			}

			// Создаем связи зависимостей.
			var links = dependencies.Select( x => (nodes.GetDictValueOrDefault( x.MasterTask ), nodes.GetDictValueOrDefault( x.SlaveTask )) )
				.Where( x => x.Item1 != null && x.Item2 != null );

			var result = GraphAlgorithms.TopologicalSort( withDependencyNodes, links );
			// Elements with no dependencies come first, ahead of the sorted ones.
			result.InsertRange( 0, withoutDependencyNodes );
			return result;
		}

		private static bool IsPrecheckCompleted(
			ProjectElement element,
			ProjectElement rootAutorunElement,
			IEnumerable<IDependency> dependencies,
			List<TreeNode> checkedElements )
		{
			// No autorun root means no precheck can pass.
			if ( rootAutorunElement == null )
				return false;

			if ( element.Project == null )
			{
				EventServerService.NLog.Info( $"[{nameof( ProjectManagementService )}] {"Precheck failed, reason: element.Project is null. ProjectElementId: {0}.".FormatWith( element.Id )}" );
				return false;
			}

			Project rootProject = rootAutorunElement.Project;
			// Only a Precheck root project runs a macro; any other autorun type on the root passes
			// at once.
			if ( rootProject.Autorun != AutorunType.Precheck )
			{
				return true;
			}

			var precheckMacroMethod = rootProject.PrecheckMacroMethod;
			// The macro gets the element, its incoming dependencies and the Guids of elements
			// already chosen. Only a boolean true passes, so a missing macro, a null result or a
			// non-boolean result all fail the check.
			bool? result = rootProject.AutorunMacro?.Run(
				new PrecheckContext( ServerGateway.Connection, element, dependencies, new HashSet<Guid>( checkedElements.Select( x => x.Element.Guid ) ) ),
				precheckMacroMethod ) as bool?;

			return result is true;
		}

		private void ActionThread( object state )
		{
			ProductConfiguration.SetCurrentThreadCulture();

			// Read only after WorkerThread has set _waitTime, because the thread-pool item is
			// queued after that assignment.
			var waitTime = _waitTime;
			while ( !_stopped )
			{
				lock ( _syncLock )
				{
					// Runs every element whose start date has passed, in queue order. The lock is
					// held while the macros run, so a new queue from the planner waits until this
					// batch is finished.
					while ( _queue.Count > 0 && _queue.Peek().StartDate.GetDateTime() <= DateTime.Now )
					{
						try
						{
							ProjectElement projectElement = _queue.Dequeue();
							var autorunMacroMethod = projectElement.Project.AutorunMacroMethod;
							var autorunMacro = projectElement.Project.AutorunMacro;

							autorunMacro?.Run( new AutorunContext( ServerGateway.Connection, projectElement ), autorunMacroMethod );
						}
						catch ( Exception ex )
						{
							// A failing macro is logged and the loop moves on to the next element.
							EventServerService.NLog.Info( ex, ex.Message );
						}
					}

					// Sleeps until the head element is due, capped at one interval. Example: head
					// due in 10 minutes with a 60-minute interval gives a 10-minute wait.
					waitTime = _queue.Count == 0
						? _waitTime
						: TimeSpan.FromTicks( Math.Min( (_queue.Peek().StartDate.GetDateTime() - DateTime.Now).Ticks, _waitTime.Ticks ) );
				}

				// A zero or negative wait means the head became due while the lock was held, so
				// the loop checks again at once.
				if ( waitTime.Ticks > 0 && !_stopped )
				{
					_actionWaitEvent.WaitOne( waitTime );
				}
			}
		}

		/// <summary>
		/// Cuts the planner's wait short so that it replans now.
		/// </summary>
		public void UpdateProjectManagementTaskQueue() => _processWaitEvent.Set();

		public void Dispose()
		{
			_processWaitEvent.Dispose();
			_actionWaitEvent?.Dispose();
		}

		private static IEnumerable<IDependency> GetElementDependencies( Reference dpReference, IEnumerable<Guid> elements )
		{
			using ( var dependencyFilter = new Filter( dpReference.ParameterGroup ) )
			{
				// Matches dependencies whose slave task is one of the given elements and whose
				// type is one of three kinds. Entries with an empty master or slave Guid are then
				// dropped.
				dependencyFilter.Terms.AddTerm( dpReference.ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask ), ComparisonOperator.IsOneOf, elements );
				dependencyFilter.Terms.AddTerm( dpReference.ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.DependencyType ), ComparisonOperator.IsOneOf, new[] { DependencyType.FinishToStart, DependencyType.StartToStart, DependencyType.StartToFinish } );

				return dpReference.Find( dependencyFilter ).OfType<IDependency>().Where( x => x.MasterTask != Guid.Empty && x.SlaveTask != Guid.Empty );
			}
		}
	}
}
