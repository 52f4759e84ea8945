/*
 * Changelist subclass that also carries the ChangelistObject it concerns, serialized after the
 * base members.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ObjectChangelist : Changelist
	{
		public ObjectChangelist( int id ) : base( id )
		{
		}

		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual ChangelistObject Object
		{
			get;
			set;
		}
	}
}
