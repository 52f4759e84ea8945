/*
 * List of ReferenceDataObject serialized as a collection data contract, with constructors for
 * empty, presized or copied lists and a helper that yields each object's key id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[CollectionDataContract]
	public class ReferenceDataObjectCollection : List<ReferenceDataObject>
	{
		public ReferenceDataObjectCollection()
		{
		}

		public ReferenceDataObjectCollection( int capacity ) : base( capacity )
		{
		}

		public ReferenceDataObjectCollection( IEnumerable<ReferenceDataObject> source ) : base( source )
		{
		}

		/// <summary>
		/// Lazy: the ids are projected while the caller enumerates, so later changes to the list
		/// show up in that enumeration.
		/// </summary>
		public IEnumerable<int> GetIds()
		{
			return this.Select( obj => obj.Key.Id );
		}
	}
}
