/*
 * ObjectKey subclass that pairs a group id and object id with a boolean value; a false value is
 * omitted when serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ObjectFlag : ObjectKey
	{
		public ObjectFlag( int groupId, int objectId, bool value ) : base( groupId, objectId )
		{
			Value = value;
		}

		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual bool Value
		{
			get;
			set;
		}
	}
}
