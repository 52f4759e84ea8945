/*
 * Result of emptying a recycle bin: a success flag and, for each reference id, the object ids that
 * were removed and those that were skipped. Callers record outcomes with AddRemovedObjects and
 * AddSkippedObjects, which group ids into one RecycleBinObjectsList per reference through
 * FindOrAddReferenceObjectsList. IsObjectRemoved and IsObjectSkipped query those groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class EmptyRecycleBinResult
	{
		/// <summary>
		/// Builds a new instance on every read, so callers can change the returned object without
		/// affecting others.
		/// </summary>
		public static EmptyRecycleBinResult EmptySuccess { get { return new EmptyRecycleBinResult { Success = true }; } }

		/// <summary>
		/// Starts as true; because EmitDefaultValue is false, only a true value is written when
		/// serialized.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual bool Success
		{
			get;
			set;
		} = true;

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual List<RecycleBinObjectsList> RemovedObjects
		{
			get;
			set;
		} = new List<RecycleBinObjectsList>();

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual List<RecycleBinObjectsList> SkippedObjects
		{
			get;
			set;
		} = new List<RecycleBinObjectsList>();

		/// <summary>
		/// Ids go into the reference's HashSet, so an id added twice for the same reference is kept
		/// once.
		/// </summary>
		public void AddRemovedObjects( int referenceId, IEnumerable<int> objectIds )
		{
			RecycleBinObjectsList referenceObjectsList = FindOrAddReferenceObjectsList( RemovedObjects, referenceId );
			referenceObjectsList.Items.AddRange( objectIds );
		}

		public void AddSkippedObjects( int referenceId, IEnumerable<int> objectIds )
		{
			RecycleBinObjectsList referenceObjectsList = FindOrAddReferenceObjectsList( SkippedObjects, referenceId );
			referenceObjectsList.Items.AddRange( objectIds );
		}

		/// <summary>
		/// Returns false when no list exists for the reference or its Items is null, because the
		/// null result of the ?. chain becomes false through GetValueOrDefault.
		/// </summary>
		public bool IsObjectRemoved( int referenceId, int objectId )
		{
			return ( RemovedObjects.Find( list => list.ReferenceId == referenceId )?.Items?.Contains( objectId ) ).GetValueOrDefault();
		}

		public bool IsObjectSkipped( int referenceId, int objectId )
		{
			return ( SkippedObjects.Find( list => list.ReferenceId == referenceId )?.Items?.Contains( objectId ) ).GetValueOrDefault();
		}

		/// <summary>
		/// Linear search by ReferenceId; when none matches, a new list is appended. For example,
		/// adding ids for reference 5 twice reuses the list created by the first call, so the
		/// collection holds one entry per reference.
		/// </summary>
		private static RecycleBinObjectsList FindOrAddReferenceObjectsList( List<RecycleBinObjectsList> collection, int referenceId )
		{
			RecycleBinObjectsList referenceObjectsList = collection.Find( list => list.ReferenceId == referenceId );

			if ( referenceObjectsList == null )
			{
				referenceObjectsList = new RecycleBinObjectsList( referenceId );
				collection.Add( referenceObjectsList );
			}

			return referenceObjectsList;
		}
	}
}
