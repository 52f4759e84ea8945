/*
 * Caches loaded reference objects in memory, found by integer id or by Guid, and can also cache
 * hierarchy links keyed by Guid. Initialize must run before any other member, because it creates
 * the collections; the link members need it to have been called with withLinks true. Most members
 * take one shared lock, while the Unsafe variants and a few properties read without it. The reset
 * methods swap in new collections rather than clearing the old ones, so lists handed out earlier
 * are unaffected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References
{
	internal sealed class ReferenceCache
	{
		/// <summary>
		/// One lock guards both the object collection and the link dictionary.
		/// </summary>
		private readonly object _sync = new object();

		/// <summary>
		/// Holds objects by id, with a separate Guid index that changes only through
		/// UpdateGuidCache, and answers version lookups.
		/// </summary>
		private LoadedObjectsCollection _loadedObjects;
		private Dictionary<Guid, ComplexHierarchyLink> _loadedLinks;

		/// <summary>
		/// Calling this again drops every cached object; when withLinks is false the link
		/// dictionary is left as it was.
		/// </summary>
		public void Initialize( bool withLinks )
		{
			_loadedObjects = new LoadedObjectsCollection();
			if( withLinks )
				_loadedLinks = new Dictionary<Guid, ComplexHierarchyLink>();
		}

		public bool SupportVersions
		{
			get { return _loadedObjects.SupportVersions; }
			set { _loadedObjects.SupportVersions = value; }
		}

		public bool HasChangingAnyObject
		{
			get
			{
				lock( _sync )
					return _loadedObjects.Values.Any( ro => ro.Changing || ro.StandAloneChanging );
			}
		}

		public int LoadedObjectCount
		{
			get { return _loadedObjects.Count; }
		}

		public bool HasLoadedObject
		{
			get { return _loadedObjects.Count > 0; }
		}

		public List<ReferenceObject> GetLoadedObjects()
		{
			lock( _sync )
				return new List<ReferenceObject>( _loadedObjects.Values );
		}

		public ReferenceObject GetObject( Int32 id )
		{
			lock( _sync )
			{
				_loadedObjects.TryGetValue( id, out ReferenceObject ro );
				return ro;
			}
		}

		public bool TryGetObject( Int32 id, out ReferenceObject ro )
		{
			lock( _sync )
				return _loadedObjects.TryGetValue( id, out ro );
		}

		/// <summary>
		/// Skips the lock, so a read that overlaps Add or Remove is not synchronized with them.
		/// </summary>
		public bool TryGetObjectUnsafe( Int32 id, out ReferenceObject ro )
		{
			return _loadedObjects.TryGetValue( id, out ro );
		}

		public ReferenceObject GetObject( Guid guid )
		{
			lock( _sync )
			{
				_loadedObjects.TryGetValue( guid, out ReferenceObject ro );
				return ro;
			}
		}

		public bool TryGetObject( Guid guid, out ReferenceObject ro )
		{
			lock( _sync )
				return _loadedObjects.TryGetValue( guid, out ro );
		}

		public bool TryGetObjectUnsafe( Guid guid, out ReferenceObject ro )
		{
			return _loadedObjects.TryGetValue( guid, out ro );
		}

		/// <summary>
		/// Scans every cached object in enumeration order and returns the first that matches, or
		/// null if none does.
		/// </summary>
		public ReferenceObject FindObject( Filter filter, MacroContext formulaContext )
		{
			lock( _sync )
				return _loadedObjects.Values.FirstOrDefault( ro => filter.Match( ro, formulaContext ) );
		}

		public List<ReferenceObject> GetObjects( ICollection<Int32> ids )
		{
			// Ids that are not cached are skipped, so the result can be shorter than ids and does
			// not line up with it by position.
			List<ReferenceObject> result = new List<ReferenceObject>( ids.Count );
			lock( _sync )
			{
				foreach( Int32 id in ids )
				{
					if( _loadedObjects.TryGetValue( id, out ReferenceObject ro ) )
						result.Add( ro );
				}
			}

			return result;
		}

		public bool TryGetVersion( Int32 id, Int32 version, out ReferenceObject ro )
		{
			lock( _sync )
				return _loadedObjects.TryGetVersion( id, version, out ro );
		}

		public bool TryGetVersionUnsafe( Int32 id, Int32 version, out ReferenceObject ro )
		{
			return _loadedObjects.TryGetVersion( id, version, out ro );
		}

		public void Add( ReferenceObject ro )
		{
			lock( _sync )
			{
				// Replaces any object already stored under this id, then points the Guid index at
				// that id.
				_loadedObjects[ ro._baseObject.Id ] = ro;
				_loadedObjects.UpdateGuidCache( ro._baseObject.Id, ro._baseObject.Guid );
			}
		}

		/// <summary>
		/// With updateGuidCache false, the Guid index is left unchanged, so a lookup by Guid may
		/// not return this object.
		/// </summary>
		public void Add( ReferenceObject ro, Boolean updateGuidCache )
		{
			lock( _sync )
			{
				_loadedObjects[ ro._baseObject.Id ] = ro;
				if( updateGuidCache )
					_loadedObjects.UpdateGuidCache( ro._baseObject.Id, ro._baseObject.Guid );
			}
		}

		public void UpdateGuidCache( ReferenceObject ro, Boolean addInCache )
		{
			lock( _sync )
			{
				// With addInCache false, only the Guid mapping is refreshed and the stored object
				// stays as it is.
				if( addInCache )
					_loadedObjects[ ro._baseObject.Id ] = ro;

				_loadedObjects.UpdateGuidCache( ro._baseObject.Id, ro._baseObject.Guid );
			}
		}

		public Boolean ContainsObject( Int32 id )
		{
			lock( _sync )
				return _loadedObjects.ContainsKey( id );
		}

		public void Replace( IEnumerable<ReferenceObject> objects )
		{
			// The reset happens before the lock is taken, so another thread can briefly see an
			// empty cache before the new objects are added.
			ResetLoadedObjects();

			lock( _sync )
			{
				foreach( ReferenceObject ro in objects )
				{
					_loadedObjects[ ro._baseObject.Id ] = ro;
					_loadedObjects.UpdateGuidCache( ro._baseObject.Id, ro._baseObject.Guid );
				}
			}
		}

		public void ResetLoadedObjects()
		{
			lock( _sync )
				_loadedObjects = new LoadedObjectsCollection { SupportVersions = _loadedObjects.SupportVersions };
		}

		public Boolean Remove( ReferenceObject ro )
		{
			Int32 id = ro._baseObject.Id;
			// Objects with an id of zero or below are never removed, and the method returns false
			// for them.
			if( id <= 0 )
				return false;

			lock( _sync )
				return _loadedObjects.Remove( id );
		}

		public void UpdateOrders( List<NewObjectOrder> newOrders )
		{
			// A null or empty list changes nothing.
			if( newOrders.IsNullOrEmpty() )
				return;

			lock( _sync )
			{
				foreach( NewObjectOrder no in newOrders )
				{
					if( _loadedObjects.TryGetValue( no.ObjectId, out ReferenceObject ro ) )
						ro._baseObject.ObjectInfo.Order = no.Order;
				}
			}
		}

		public List<KeyValuePair<Int32, ReferenceObject>> UpdateOrdersAndGetChanged( List<NewObjectOrder> newOrders )
		{
			List<KeyValuePair<Int32, ReferenceObject>> result = new List<KeyValuePair<Int32, ReferenceObject>>( newOrders.Count );

			lock( _sync )
			{
				foreach( NewObjectOrder no in newOrders )
				{
					if( _loadedObjects.TryGetValue( no.ObjectId, out ReferenceObject ro ) )
					{
						// The key holds the order from before the overwrite; an object moved from
						// order 3 to order 5 comes back as the pair (3, object).
						result.Add( new KeyValuePair<Int32, ReferenceObject>( ro._baseObject.ObjectInfo.Order, ro ) );
						ro._baseObject.ObjectInfo.Order = no.Order;
					}
				}
			}

			return result;
		}

		public List<ComplexHierarchyLink> GetLoadedHierarchyLinks()
		{
			lock( _sync )
				return new List<ComplexHierarchyLink>( _loadedLinks.Values );
		}

		public bool TryGetHierarchyLink( Guid guid, out ComplexHierarchyLink hl )
		{
			lock( _sync )
				return _loadedLinks.TryGetValue( guid, out hl );
		}

		public void Add( ComplexHierarchyLink hl )
		{
			lock( _sync )
				_loadedLinks[ hl.Guid ] = hl;
		}

		public void ResetLoadedLinks()
		{
			// Creates a new dictionary only when links were enabled, and takes no lock.
			if( _loadedLinks != null )
				_loadedLinks = new Dictionary<Guid, ComplexHierarchyLink>();
		}

		public Boolean Remove( ComplexHierarchyLink hierarchyLink )
		{
			lock( _sync )
				return _loadedLinks.Remove( hierarchyLink.Guid );
		}

		public void Remove( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			lock( _sync )
			{
				foreach( ComplexHierarchyLink hl in hierarchyLinks )
					_loadedLinks.Remove( hl.Guid );
			}
		}

		public ComplexHierarchyLink GetPrimaryLink( Int32 childObjectId )
		{
			lock( _sync )
				return _loadedLinks.Values.FirstOrDefault( link => link.ChildObjectId == childObjectId && link.IsPrimary );
		}
	}
}
