/*
 * Manages dependency records that join a master and a slave task or project, by searching for them
 * and deleting them. Each method builds a Filter over the MasterTask, SlaveTask, MasterProject,
 * SlaveProject or DependencyType fields and passes it to Find. The results are either returned,
 * deleted one at a time, or deleted in bulk through Reference.Delete. The nested Factory builds
 * the reference and its class tree from a parameter group. The recursive project search repeats
 * the search on the projects found at the far end of each dependency until no unvisited project
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.Dependencies
{
	/// <summary>
	/// Класс специальной ссылки, реализующей взамодействие со связями в PDM.
	/// </summary>
	public class DependenciesReference : SpecialReference<DependencyObject>
	{
		/// <summary>
		/// Возвращает уникальный идентификатор специальной ссылки.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid( "e13cee45-39fa-43ff-ba2a-957294d975bf" );

		internal ProjectManager ProjectManager
		{
			get;
			set;
		}

		internal event DependencyChangedEventHandler DependencyChanged;
		internal void RaiseDependencyChanged( DependencyChangedArgs args )
		{
			// The handler is copied into a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var handler = DependencyChanged;
			if( handler != null )
				handler( this, args );
		}

		/// <summary>
		/// Класс, представляющий фабрику ссылки.
		/// </summary>
		public class Factory : SpecialReferenceFactory<DependenciesReference, DependenciesTypes>
		{
			/// <summary>
			/// The constructor is internal, so only code in this assembly can create a factory.
			/// </summary>
			internal Factory()
			{
			}

			/// <summary>
			/// Создает специальную ссылку.
			/// </summary>
			/// <param name="masterGroup">Группа параметров объекта-владельца.</param>
			/// <returns>Экземпляр специальной ссылки.</returns>
			public override DependenciesReference CreateReference( ParameterGroup masterGroup )
			{
				return new DependenciesReference( masterGroup );
			}

			/// <summary>
			/// Создает дерево классов специальной ссылки.
			/// </summary>
			/// <param name="masterGroup">Группа параметров родителя.</param>
			/// <returns>Экземпляр дерева классов.</returns>
			public override DependenciesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new DependenciesTypes( masterGroup );
			}
		}

		/// <summary>
		/// Возвращает дерево классов специальной ссылки.
		/// </summary>
		public new DependenciesTypes Classes
		{
			// The as-cast returns null, rather than throwing, when the base class tree is not a
			// DependenciesTypes.
			get { return base.Classes as DependenciesTypes; }
		}

		/// <summary>
		/// Создает объект ссылки для заданного класса.
		/// </summary>
		/// <param name="classObject">Класс, для которого требуется создать объект ссылки.</param>
		/// <returns>Созданный объект.</returns>
		protected override DependencyObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any class that is not a DependenciesType produces null instead of an object. Every
			// accepted class produces the same kind of DependencyObject, bound to this reference.
			DependenciesType classInfo = classObject as DependenciesType;

			if( classInfo == null )
				return null;

			return new DependencyObject( this );
		}

		/// <summary>
		/// Создает ссылку для заданного подключения к серверу.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		public DependenciesReference( ServerConnection connection ) : base( connection, ReferenceId )
		{
		}

		/// <summary>
		/// This constructor is private, so the Factory's CreateReference is the way to build a
		/// reference from a parameter group.
		/// </summary>
		private DependenciesReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public static class GlobalParameterKeys
		{
			/// <summary>
			/// This is the key of the global parameter that CanUseDelayRange looks up.
			/// </summary>
			public static readonly Guid UseDependencyDelayRange = new Guid("8fe01c25-c689-4425-91b4-2e2e0117051b");
		}

		/// <summary>
		/// Указывает, можно ли использовать временной интервал для расчета отложенного начала зависимой работы.
		/// </summary>
		public bool CanUseDelayRange
		{
			get
			{
				// Each step is null-conditional, so a missing connection, a missing parameter
				// collection or a missing parameter all lead to false instead of an exception.
				GlobalParameter parameter = Connection?.References.GlobalParameters?.Find( GlobalParameterKeys.UseDependencyDelayRange );
				bool? value = parameter?.Value.GetBoolean();
				// The result is true only when the parameter holds an explicit true. A null or
				// false value gives false.
				return value.HasValue && value.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Удаляет связи, проходящие через указанную задачу.
		/// </summary>
		/// <param name="elementId">Идентификатор задачи, связи проходящие через которую, необходимо удалить.</param>
		public void DeleteDependencies( Guid elementId )
		{
			using( Filter filter = new Filter( ParameterGroup ) )
			{
				// The four terms are joined by Or, so a dependency matches if the id is in any of
				// its task or project end fields. For example, id X deletes both A→X and X→B.
				filter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterTask ), ComparisonOperator.Equal, elementId );
				filter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask ), ComparisonOperator.Equal, elementId ).LogicalOperator = LogicalOperator.Or;
				filter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterProject ), ComparisonOperator.Equal, elementId ).LogicalOperator = LogicalOperator.Or;
				filter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveProject ), ComparisonOperator.Equal, elementId ).LogicalOperator = LogicalOperator.Or;

				foreach( DependencyObject dependency in Find( filter ) )
				{
					dependency.Delete();
				}
			}
		}

		/// <summary>
		/// Удаляет связи, проходящие через указанные задачи и проекты.
		/// </summary>
		/// <param name="elements">Идентификаторы задач и проектов, связи проходящие через которые, необходимо удалить.</param>
		public void DeleteDependencies( Guid[] elements )
		{
			// All mode joins the master and slave terms with Or, so a dependency is removed if
			// either end is in the array.
			DeleteDependencies( elements, DeleteDependenciesMode.All );
		}

		internal void DeleteDependencies( IEnumerable<Guid> elements, DeleteDependenciesMode mode )
		{
			using( Filter deletionFilter = CreateDeletionFilter( elements, mode ) )
			{
				// Everything found is deleted in one call, rather than calling Delete on each
				// object.
				Reference.Delete( Find( deletionFilter ) );
			}
		}

		internal void DeleteLinks( IEnumerable<Guid> elements, DeleteDependenciesMode mode )
		{
			using( Filter deletionFilter = CreateDeletionFilter( elements, mode ) )
			{
				// This And term limits the deletion to link types, excluding every type listed by
				// GetNotLinkTypes. It applies to the whole pair because CreateDeletionFilter has
				// already grouped the master and slave terms.
				deletionFilter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.DependencyType ), ComparisonOperator.IsNotOneOf, DependencyTypeExt.GetNotLinkTypes() ).LogicalOperator = LogicalOperator.And;

				Reference.Delete( Find( deletionFilter ) );
			}
		}

		/// <summary>
		/// Удаляет связь между задачами.
		/// </summary>
		/// <param name="masterElement">Идентификатор ведущей задачи.</param>
		/// <param name="slaveElement">Идентификатор ведомой задачи.</param>
		public void DeleteDependency( Guid masterElement, Guid slaveElement )
		{
			foreach( DependencyObject dependency in FindDependencies( masterElement, slaveElement ) )
			{
				dependency.Delete();
			}
		}

		internal void DeleteDependency( Guid masterElement, Guid slaveElement, DependencyType dependencyType )
		{
			foreach( DependencyObject dependency in FindDependencies( masterElement, slaveElement, dependencyType ) )
			{
				dependency.Delete();
			}
		}

		private Filter CreateDeletionFilter( IEnumerable<Guid> elements, DeleteDependenciesMode mode )
		{
			// InnerElements needs both ends to be in the set, while any other mode needs only one.
			// For example, with elements {A,B}, the dependency A→C is deleted under All and kept
			// under InnerElements. Only the task fields are checked here, not the project fields.
			LogicalOperator logicalOperator = mode == DeleteDependenciesMode.InnerElements ? LogicalOperator.And : LogicalOperator.Or;
			Filter deletionFilter = new Filter( ParameterGroup );
			deletionFilter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterTask ), ComparisonOperator.IsOneOf, elements );
			deletionFilter.Terms.AddTerm( ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask ), ComparisonOperator.IsOneOf, elements ).LogicalOperator = logicalOperator;

			// The terms are grouped so that any term added later is combined with the whole
			// (master, slave) condition and not only with the last term. The caller owns the
			// returned filter and disposes it.
			deletionFilter.Terms.GroupTerms( deletionFilter.Terms.ToArray() );
			return deletionFilter;
		}

		/// <summary>
		/// The match is on direction: masterElement must be the master task and slaveElement the
		/// slave task, so the reverse dependency is not found. When dependencyType is given, the
		/// result is also narrowed to that type.
		/// </summary>
		private IEnumerable<DependencyObject> FindDependencies( Guid masterElement, Guid slaveElement, DependencyType? dependencyType = null )
		{
			using( Filter filter = new Filter( ParameterGroup ) )
			{
				ParameterInfo masterTaskFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterTask );
				filter.Terms.AddTerm( masterTaskFieldInfo, ComparisonOperator.Equal, masterElement );

				ParameterInfo slaveTaskFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask );
				filter.Terms.AddTerm( slaveTaskFieldInfo, ComparisonOperator.Equal, slaveElement ).LogicalOperator = LogicalOperator.And;

				if( dependencyType.HasValue )
				{
					ParameterInfo typeFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.DependencyType );
					filter.Terms.AddTerm( typeFieldInfo, ComparisonOperator.Equal, dependencyType ).LogicalOperator = LogicalOperator.And;
				}

				return Find( filter ).OfType<DependencyObject>();
			}
		}

		/// <summary>
		/// Возвращает все связи проекта.
		/// </summary>
		public IEnumerable<DependencyObject> FindDependencies( Guid projectElementId, bool includeNotLinkDependencies )
		{
			using( Filter filter = new Filter( ParameterGroup ) )
			{
				// Both terms use the task fields, not the project fields, so the method finds
				// dependencies where the given id is the master task or the slave task.
				ParameterInfo masterProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterTask );
				filter.Terms.AddTerm( masterProjectFieldInfo, ComparisonOperator.Equal, projectElementId );

				ParameterInfo slaveProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask );
				filter.Terms.AddTerm( slaveProjectFieldInfo, ComparisonOperator.Equal, projectElementId ).LogicalOperator = LogicalOperator.Or;

				if( !includeNotLinkDependencies ) // исключаем чужие связи
				{
					// Grouping makes the filter read (master = id Or slave = id) And type ≠ t1 And
					// type ≠ t2 … Without it, the And terms would bind only to the slave term.
					filter.Terms.GroupTerms( filter.Terms.ToArray() ); // делает терм глобальным (видимым всему фильтру)
					foreach( DependencyType dependencyType in DependencyTypeExt.GetNotLinkTypes() )
					{
						ParameterInfo typeFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.DependencyType );
						filter.Terms.AddTerm( typeFieldInfo, ComparisonOperator.NotEqual, dependencyType ).LogicalOperator = LogicalOperator.And;
					}
				}

				return Find( filter ).OfType<DependencyObject>();
			}
		}

		/// <summary>
		/// Возвращает все зависимости проекта.
		/// </summary>
		public IEnumerable<DependencyObject> FindDependencies( Project project, bool recursive, out Guid[] dependentProjects )
		{
			// The project is identified by its system Guid.
			return FindDependencies( project.SystemFields.Guid, recursive, out dependentProjects );
		}

		/// <summary>
		/// Возвращает все зависимости и связи проекта.
		/// </summary>
		private IEnumerable<DependencyObject> FindDependencies( Guid elementId, bool recursive, out Guid[] dependentProjects )
		{
			// In recursive mode, the search spreads outward. Each pass finds dependencies that
			// touch the current frontier and skips any whose ends are both outside the visited set
			// or already counted. It then marks the frontier as visited, and the next frontier
			// becomes the other end of each new non-synchronization dependency. Synchronization
			// dependencies are kept in the result but are not followed. Example: P–Q (ordinary)
			// and Q–R (sync). Pass 1 returns P–Q, so visited is {P} and the frontier is {Q}. Pass
			// 2 returns Q–R, visited becomes {P,Q} and the frontier is empty. The result is
			// dependentProjects = {Q}.
			List<DependencyObject> result = new List<DependencyObject>();
			if( recursive )
			{
				HashSet<Guid> projects = new HashSet<Guid>();

				Guid[] elementsToExport = new Guid[] { elementId };
				do
				{
					var dependencies = FindDependencies( elementsToExport, projects ).ToArray();
					result.AddRange( dependencies );

					projects.AddRange( elementsToExport );
					elementsToExport = dependencies
							.Where( d => ((IDependency)d).Type != DependencyType.Synchronization )
							.SelectMany( o => new Guid[] { o.MasterProject, o.SlaveProject } )
							.Distinct()
							.Where( o => !projects.Contains( o ) ).ToArray();
				} while( elementsToExport.Length != 0 );

				// The starting element is removed, so only projects reached through dependencies
				// are reported.
				dependentProjects = projects.Where( p => p != elementId ).ToArray();
			}
			else
			{
				// Without recursion there is no exclusion set and no dependent projects are
				// reported.
				result.AddRange( FindDependencies( new Guid[] { elementId }, null ) );
				dependentProjects = Array.Empty<Guid>();
			}

			return result;
		}

		private IEnumerable<DependencyObject> FindDependencies( Guid[] elements, HashSet<Guid> excludedElements )
		{
			using( Filter filter = new Filter( ParameterGroup ) )
			{
				// The first group matches a dependency whose master or slave project is in
				// elements. It is joined by And with the exclusion group below, when that group
				// exists.
				TermGroup masterGroup = filter.Terms.AddGroup( LogicalOperator.And );
				ParameterInfo masterProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterProject );
				masterGroup.AddTerm( masterProjectFieldInfo, ComparisonOperator.IsOneOf, elements );

				ParameterInfo slaveProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveProject );
				masterGroup.AddTerm( slaveProjectFieldInfo, ComparisonOperator.IsOneOf, elements ).LogicalOperator = LogicalOperator.Or;

				// A null or empty set skips the exclusion. This happens on the first recursive
				// pass and in the non-recursive case.
				if( excludedElements != null && excludedElements.Count > 0 )
				{
					TermGroup exclusionGroup = filter.Terms.AddGroup( LogicalOperator.And );
					ParameterInfo excludedFromMasterProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.MasterProject );
					// A dependency is dropped only when both its master and its slave project are
					// outside excludedElements, which keeps dependencies already collected through
					// a visited project from being returned again.
					exclusionGroup.AddTerm( excludedFromMasterProjectFieldInfo, ComparisonOperator.IsNotOneOf, excludedElements );
					ParameterInfo excludedFromSlaveProjectFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveProject );
					exclusionGroup.AddTerm( excludedFromSlaveProjectFieldInfo, ComparisonOperator.IsNotOneOf, excludedElements ).LogicalOperator = LogicalOperator.And;
				}

				return Find( filter ).OfType<DependencyObject>();
			}
		}

		internal IEnumerable<DependencyObject> FindParentToChildDependencies( Guid[] children )
		{
			using( Filter filter = new Filter( ParameterGroup ) )
			{
				// The given ids are matched against the SlaveTask field, and only ParentToChild
				// dependencies are kept. This yields the dependencies in which one of the children
				// is the slave.
				ParameterInfo masterChildFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.SlaveTask );
				filter.Terms.AddTerm( masterChildFieldInfo, ComparisonOperator.IsOneOf, children );
				ParameterInfo typeFieldInfo = ParameterGroup.OneToOneParameters.Find( DependencyObject.FieldKeys.DependencyType );
				filter.Terms.AddTerm( typeFieldInfo, ComparisonOperator.Equal, DependencyType.ParentToChild ).LogicalOperator = LogicalOperator.And;

				return Find( filter ).OfType<DependencyObject>();
			}
		}
	}
}
