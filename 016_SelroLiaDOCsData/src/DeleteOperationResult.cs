/*
 * Reports one delete result: whether the object was deleted, and new object orders, a list that
 * the constructor starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Нформация о результате операции удаления.
	/// </summary>
	[DataContract]
	public class DeleteOperationResult
	{
		public DeleteOperationResult()
		{
			NewOrders = new List<NewObjectOrder>();
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual bool IsDeleted { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<NewObjectOrder> NewOrders { get; set; }
	}
}
