/*
 * Set of object ids collected for an export, carrying along the export settings, parameter group
 * trees, class information, cached links and mode used while collecting them. ObjectsOnly and
 * ChildrenAdded record how ids were added: the Add overloads and AddRange clear ObjectsOnly unless
 * told the id is object-only, and AddChild sets ChildrenAdded. It is not a data contract.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
	public class ReferenceLinkedObjects : HashSet<int>
	{
		public ReferenceLinkedObjects()
		{
		}

		public ReferenceLinkedObjects( ExportDataSettings settings )
		{
			Settings = settings;
		}

		public ReferenceLinkedObjects( bool objectsOnly )
		{
			ObjectsOnly		= objectsOnly;
			ChildrenAdded	= false;
		}

		/// <summary>
		/// Copies only ObjectsOnly and ChildrenAdded; the ids and the other properties of the
		/// source are not copied.
		/// </summary>
		public ReferenceLinkedObjects( ReferenceLinkedObjects source )
		{
			ObjectsOnly		= source.ObjectsOnly;
			ChildrenAdded	= source.ChildrenAdded;
		}

		public ReferenceLinkedObjects( ReferenceLinkedObjects source, ExportDataSettings settings ) : this( source )
		{
			Settings = settings;
		}

		public ReferenceLinkedObjects( IEnumerable<int> source ) : base( source )
		{
		}

		public ReferenceLinkedObjects( IEnumerable<int> source, ExportDataSettings settings ) : base( source )
		{
			Settings = settings;
		}

		public bool ObjectsOnly
		{
			get;
			set;
		}

		public bool ChildrenAdded
		{
			get;
			set;
		}

		public bool IncludeStructure
		{
			get;
			set;
		}

		public ParameterGroupCollection AllParameterGroupTree
		{
			get;
			set;
		}

		public ParameterGroupCollection ParameterGroupTree
		{
			get;
			set;
		}

		public ParameterGroupCollection ObjectsParameterGroupTree
		{
			get;
			set;
		}

		public ReferenceClassesInfo ReferenceClasses
		{
			get;
			set;
		}

		public ExportDataSettings Settings
		{
			get;
			set;
		}

		public ExportDataReferenceSettings StructureSettings
		{
			get;
			set;
		}

		public HashSet<int> NotChangeObjects
		{
			get;
			set;
		}

		public List<HierarchyLinkData> CachedLinks
		{
			get;
			set;
		}
		
		public ExportObjectsMode ObjectsMode
		{
			get;
			set;
		}

		/// <summary>
		/// Clears ObjectsOnly even when the id was already present and base.Add returns false.
		/// </summary>
		public new bool Add( int id )
		{
			bool addResult = base.Add( id );

			ObjectsOnly = false;

			return addResult;
		}

		public void AddRange( IEnumerable<int> ids )
		{
			foreach ( int id in ids )
			{
				base.Add( id );
			}

			ObjectsOnly = false;
		}

		/// <summary>
		/// ObjectsOnly can only be cleared here, never set: passing true leaves its current value
		/// unchanged.
		/// </summary>
		public void Add( int id, bool objectsOnly )
		{
			base.Add( id );

			if ( !objectsOnly )
			{
				ObjectsOnly = false;
			}
		}

		/// <summary>
		/// Leaves ObjectsOnly unchanged and marks that at least one child id was added.
		/// </summary>
		public void AddChild( int id )
		{
			base.Add( id );

			ChildrenAdded = true;
		}
	}
}
