/*
 * Loads extra parameter values for objects that are already saved and loaded. The constructor
 * builds an id-and-version table from the objects and a map from id to object. The table is sent
 * to the server, and the converter writes the returned rows back onto the same objects through the
 * map. Load and LoadAsync are the only entry points, and they request exactly as many rows as
 * there are objects. The inherited paging and chunk methods throw.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Data;
	using RPC.Client;
	using References;
	using Resources.Strings;

	sealed class ObjectsAdditionalParametersLoader : ObjectLoader
	{
		private readonly Dictionary<int, ReferenceObject> _objectMap;
		private readonly DynamicDataTable _objectTable;

		/// <summary>
		/// Unsaved objects have Id 0 and are rejected before any table is built.
		/// </summary>
		public ObjectsAdditionalParametersLoader( ReferenceObject @object ) :
			base( @object, null, true )
		{
			if( @object.Id == 0 )
			{
				throw new ArgumentException( Messages.CannotLoadAdditionalParameterOnAddedObject );
			}

			(_objectMap, _objectTable) = ObjectsTableMapper.CreateIdWithVersionTable( @object.Reference.Id, new[] { @object } );
		}

		/// <summary>
		/// The first object becomes the loader's owner and supplies the reference id for the table,
		/// so an empty list fails on indexing. Any object with Id 0 rejects the whole list.
		/// </summary>
		public ObjectsAdditionalParametersLoader( IReadOnlyList<ReferenceObject> objects ) :
			base( objects[ 0 ], null, true )
		{
			if( objects.Any( x => x.Id == 0 ) )
			{
				throw new ArgumentException( Messages.CannotLoadAdditionalParametersOnAddedObject );
			}

			(_objectMap, _objectTable) = ObjectsTableMapper.CreateIdWithVersionTable( objects[ 0 ].Reference.Id, objects );
		}

		internal override bool ForceLoadRequiredParametersAndIndexes
		{
			get { return false; }
		}

		/// <summary>
		/// Calls base.LoadNext directly because this class's LoadNext override throws. The count
		/// equals the number of objects, with offset 0.
		/// </summary>
		public void Load( LoadSettings loadSettings )
		{
			base.LoadNext( loadSettings, _objectMap.Count, 0 );
		}

		public ValueTask LoadAsync( LoadSettings loadSettings, CancellationToken token = default( CancellationToken ) )
		{
			return base.LoadNextAsync( loadSettings, _objectMap.Count, 0, token );
		}

		protected override ResponseReader<DynamicDataSet> GetReader( ObjectLoadSettings settings, ClientCallContext context = null )
		{
			return Object.Reference.Connection.Server.GetObjectsAdditionalParameters( Object.Reference.Id, _objectTable, settings, context );
		}

		protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync( ObjectLoadSettings settings, ClientCallContext context = null )
		{
			return Object.Reference.Connection.Server.GetObjectsAdditionalParametersAsync( Object.Reference.Id, _objectTable, settings, context );
		}

		/// <summary>
		/// Blocks partial or offset loads, since the row set is fixed by the constructor's table.
		/// </summary>
		public override void LoadNext( LoadSettings loadSettings, int count, int offset = 0 )
		{
			throw new NotSupportedException( "Use Load(LoadSettings loadSettings) instead" );
		}

		public override ValueTask LoadNextAsync( LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default( CancellationToken ) )
		{
			throw new NotSupportedException( "Use Load(LoadSettings loadSettings) instead" );
		}

		public override void LoadChunk( Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0 )
		{
			throw new NotSupportedException();
		}

		public override IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync( LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default( CancellationToken ) )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Shares _objectMap with the converter, so the returned rows update the very objects
		/// passed to the constructor.
		/// </summary>
		protected override ObjectConverter CreateConverter( LoadSettings loadSettings, CancellationToken token = default( CancellationToken ) )
		{
			return new ObjectsAdditionalParametersConverter( _objectMap, loadSettings, token );
		}
	}
}
