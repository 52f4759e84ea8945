/*
 * Loads the children of a reference object from the server through a simple-hierarchy query,
 * fetching either direct children only or the whole subtree. Three flags packed into one bitmask
 * shape each request: recursion depth, private-folder filtering and prototype inclusion. Before
 * each request the load settings built by the base loader are extended with these flags. A
 * recursive load runs on a temporary loader, then regroups the flat result by ParentId and hands
 * each group to the children loader of its owner. Adding and removing objects keeps the parent's
 * HasChildren and HasSubfolders flags in step with what is loaded.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Data;
	using Data.Search;
	using RPC.Client;
	using References;
	using References.Projects;

	class ObjectSimpleHierarchyLoader : ObjectLoader
	{
		/// <summary>
		/// Bitmask behind the three bool properties; it starts at None, so all of them are off.
		/// </summary>
		private AdditionalSettings _settings;

		public ObjectSimpleHierarchyLoader( ReferenceObject parentObject, LoadSettingsFilter filter ) :
			base( parentObject, filter, true )
		{
		}

		public bool Recursive
		{
			get
			{
				return ( _settings & AdditionalSettings.Recursive ) != AdditionalSettings.None;
			}
			set
			{
				SetSettings( AdditionalSettings.Recursive, value );
			}
		}

		public bool IgnorePrivateFolders
		{
			get
			{
				return ( _settings & AdditionalSettings.IgnorePrivateFolders ) != AdditionalSettings.None;
			}
			set
			{
				SetSettings( AdditionalSettings.IgnorePrivateFolders, value );
			}
		}

		public bool LoadPrototypes
		{
			get
			{
				return ( _settings & AdditionalSettings.LoadPrototypes ) != AdditionalSettings.None;
			}
			set
			{
				SetSettings( AdditionalSettings.LoadPrototypes, value );
			}
		}

		protected override ResponseReader<DynamicDataSet> GetReader( ObjectLoadSettings settings, ClientCallContext context = null )
		{
			// An object with Id 0 that is not the root has nothing on the server to query, so no
			// reader is returned.
			if( Object.Id == 0 && !Object.IsRoot )
			{
				return null;
			}
			// The depth argument is 0 when Recursive and 1 otherwise, and the parent is passed as
			// a one-element id list.
			return Object.Reference.Connection.Server.GetSimpleHierarchyObjects( Object.Reference.Id, settings, new List<int>( 1 ) { Object.Id }, Recursive ? 0 : 1, context );
		}

		protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync( ObjectLoadSettings settings, ClientCallContext context = null )
		{
			if( Object.Id == 0 && !Object.IsRoot )
			{
				// The cast picks the ValueTask constructor that takes a result, since a bare null
				// would also fit the Task overload.
				return new ValueTask<ResponseReader<DynamicDataSet>>( (ResponseReader<DynamicDataSet>)null );
			}

			return Object.Reference.Connection.Server.GetSimpleHierarchyObjectsAsync( Object.Reference.Id, settings, new List<int>( 1 ) { Object.Id }, Recursive ? 0 : 1, context );
		}

		protected override int LoadCount( ObjectLoadSettings settings )
		{
			// Uses the same id list and depth as GetReader, so the count matches the rows that the
			// reader returns.
			return Object.Reference.Connection.Server.GetSimpleHierarchyObjectsCount( Object.Reference.Id, settings, new List<int>() { Object.Id }, Recursive ? 0 : 1 );
		}

		protected override ValueTask<int> LoadCountAsync( ObjectLoadSettings settings, CancellationToken token )
		{
			return Object.Reference.Connection.Server.GetSimpleHierarchyObjectsCountAsync( Object.Reference.Id, settings, new List<int>() { Object.Id }, Recursive ? 0 : 1, token );
		}

		protected override ObjectLoadSettings CreateLoadSettings( LoadSettings loadSettings, int count, int offset )
		{
			ObjectLoadSettings loadObjectSettings = base.CreateLoadSettings( loadSettings, count, offset );
			// The base settings must be ReferenceLoadSettings, otherwise this cast throws.
			var referenceSettings = (ReferenceLoadSettings)loadObjectSettings;

			referenceSettings.CheckOnlyHasSubfolders = loadSettings.CheckOnlyHasSubfolders;

			if( IgnorePrivateFolders )
			{
				referenceSettings.PrivateFolderOwnerId = -1;
			}

			// When the parent itself is marked deleted and is not checked out, its deleted
			// children are requested as well.
			if( Object._baseObject.ObjectInfo.Deleted && !Object.IsCheckedOut )
			{
				referenceSettings.LoadDeleted = DeletedLoadSettings.Load;
			}

			if( LoadPrototypes )
			{
				loadObjectSettings.AddState( ReferenceDataObject.States.Prototype );
			}

			return loadObjectSettings;
		}

		/// <summary>
		/// Mirrors CreateLoadSettings step for step, so a change to one must be made to the other.
		/// </summary>
		protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync( LoadSettings loadSettings, int count, int offset, CancellationToken token )
		{
			var loadObjectSettings = await base.CreateLoadSettingsAsync( loadSettings, count, offset, token ).ConfigureAwait( false );
			var referenceSettings = (ReferenceLoadSettings)loadObjectSettings;

			referenceSettings.CheckOnlyHasSubfolders = loadSettings.CheckOnlyHasSubfolders;

			if( IgnorePrivateFolders )
			{
				referenceSettings.PrivateFolderOwnerId = -1;
			}

			if( Object._baseObject.ObjectInfo.Deleted && !Object.IsCheckedOut )
			{
				referenceSettings.LoadDeleted = DeletedLoadSettings.Load;
			}

			if( LoadPrototypes )
			{
				loadObjectSettings.AddState( ReferenceDataObject.States.Prototype );
			}

			return loadObjectSettings;
		}

		protected override void ClearObject( ReferenceObject ro )
		{
			base.ClearObject( ro );
			// Also empties the object's own child collection, so that reloaded rows do not sit
			// beside stale children.
			ro.Children.Clear();
		}

		public override void OnLoad( LoadSettings loadSettings )
		{
			base.OnLoad( loadSettings );

			// Only direct-child loads are sorted here; the recursive path sorts each parent's
			// group in SetObjects.
			if( !Recursive )
			{
				SortProjects( Object.Reference, loadSettings, GetObjects( false ) );
			}
		}

		public static void SortProjects( Reference reference, LoadSettings loadSettings, List<ReferenceObject> objects )
		{
			// Sorts only for project references with no explicit sort fields, when not loading
			// deleted objects only; a null list is skipped.
			if( reference is ProjectReference && objects != null && loadSettings.SortFields.Count == 0 && loadSettings._deletedLoadSettings != DeletedLoadSettings.DeletedOnly )
			{
				objects.Sort( new ProjectReference.AfterLoadComparer() );
			}
		}

		public override void AddObject( ReferenceObject ro )
		{
			base.AddObject( ro );

			// Flags on the root object are never maintained.
			if( !Object.IsRoot )
			{
				Object._baseObject.ObjectInfo.HasChildren = true;
				if( ro.Class != null )
				{
					// The OR means that a single child able to contain children keeps
					// HasSubfolders true.
					Object._baseObject.ObjectInfo.HasSubfolders |= ro.Class.CanContainChildren;
				}
			}
		}

		public override bool RemoveObject( ReferenceObject ro )
		{
			bool result = base.RemoveObject( ro );

			// Flags are recomputed only after a full load, because CountLoaded after a partial
			// load does not reflect all children.
			if( result && !Object.IsRoot && State == LoadState.Loaded )
			{
				Object._baseObject.ObjectInfo.HasChildren = CountLoaded > 0;
				if( ro.Class != null && ro.Class.CanContainChildren )
				{
					// Rescans the remaining children only when the removed child could itself have
					// made HasSubfolders true.
					Object._baseObject.ObjectInfo.HasSubfolders = CountLoaded > 0 && GetObjects( false ).Any( c => c.Class != null && c.Class.CanContainChildren );
				}
			}

			return result;
		}

		public override List<ReferenceObject> RecursiveLoad( int maxCount, LoadSettings loadSettings )
		{
			// The temporary loader copies this loader's flags and then forces Recursive, leaving
			// this loader's own setting unchanged.
			var loader = new ObjectSimpleHierarchyLoader( Object, Filter ) { _settings = _settings, Recursive = true };
			loader.LoadNext( loadSettings, maxCount );

			return SetObjects( loader, loadSettings );
		}

		public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync( int maxCount, LoadSettings loadSettings, CancellationToken token = default( CancellationToken ) )
		{
			var loader = new ObjectSimpleHierarchyLoader( Object, Filter ) { _settings = _settings, Recursive = true };
			await loader.LoadNextAsync( loadSettings, maxCount, 0, token ).ConfigureAwait( false );

			return SetObjects( loader, loadSettings );
		}

		private List<ReferenceObject> SetObjects( ObjectSimpleHierarchyLoader loader, LoadSettings loadSettings )
		{
			List<ReferenceObject> objects = loader.GetObjects( false );
			// An empty result clears this loader and leaves it holding an empty list.
			if( loader.CountLoaded == 0 || objects == null )
			{
				Clear();
				SetObjects( new List<ReferenceObject>() );
				return new List<ReferenceObject>();
			}

			// With a filter or a partial load the flat list is returned without being distributed,
			// because the tree could be incomplete.
			if( this.Filter != null || loader.State != LoadState.Loaded )
			{
				return objects;
			}
			// The extra slot in the capacity is for the parent's own node.
			var map = new Dictionary<int, Node>( loader.CountLoaded + 1 );
			foreach( var obj in objects )
			{
				map[ obj._baseObject.Id ] = new Node( obj );
			}
			map[ this.Object._baseObject.Id ] = new Node( this.Object );

			foreach( var obj in objects )
			{
				// Groups by ParentId: with parent 10, child 11 (ParentId 10) and grandchild 12
				// (ParentId 11), 11 joins node 10 and 12 joins node 11; objects whose parent is
				// not in the map stay unattached.
				if( map.TryGetValue( obj._baseObject.ObjectInfo.ParentId, out var parent ) )
				{
					parent.Children.Add( obj );
				}
			}

			foreach( var node in map.Values )
			{
				SortProjects( this.Object.Reference, loadSettings, node.Children );
				// Every node's list, even an empty one, replaces its owner's children, so leaf
				// objects end up with an empty loaded list.
				node.Owner.Children._loader.SetObjects( node.Children );
			}
			if( this.Object.Reference is ProjectReference )
			{
				// The flat list returned to the caller is also put in project order.
				SortProjects( this.Object.Reference, loadSettings, objects );
			}
			return objects;
		}


		/// <summary>
		/// Pairs an owner object with the children collected for it while the tree is rebuilt.
		/// </summary>
		protected sealed class Node
		{
			public readonly List<ReferenceObject> Children = new List<ReferenceObject>();
			public readonly ReferenceObject Owner;
			public Node( ReferenceObject owner )
			{
				Owner = owner;
			}
		}

		/// <summary>
		/// Sets the given bits when add is true and clears them otherwise.
		/// </summary>
		private void SetSettings( AdditionalSettings settings, bool add )
		{
			if( add )
			{
				_settings |= settings;
			}
			else
			{
				_settings &= ~settings;
			}
		}

		/// <summary>
		/// Each member occupies its own bit, so the flags combine freely in _settings.
		/// </summary>
		[Flags]
		private enum AdditionalSettings
		{
			None = 0,
			Recursive = 1 << 0,
			IgnorePrivateFolders = 1 << 1,
			LoadPrototypes = 1 << 2,
		}
	}
}
