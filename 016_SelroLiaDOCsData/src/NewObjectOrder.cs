/*
 * Assigns a new order value to an object id. ToString prints both, as in "Id:5 Order:2". Zero
 * values are omitted when serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NewObjectOrder
	{
		public NewObjectOrder(int objectId, int order)
		{
			ObjectId = objectId;
			Order    = order;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ObjectId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Order
		{
			get;
			set;
		}

		public override string ToString()
		{
			return $"Id:{ObjectId} Order:{Order}";
		}
	}
}
