/*
 * Class tree and class node for the order-items reference; OrderItemsReference creates an
 * OrderItemObject only for classes of type OrderItemsType.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.OrderItems
{
	public class OrderItemsTypes : SpecialClassTree<OrderItemsType>
	{
		internal OrderItemsTypes(ParameterGroup group) : base(group)
		{
		}

		protected override OrderItemsType CreateClassObject(Guid classGuid)
		{
			// classGuid is ignored, so every class in this tree becomes an OrderItemsType.
			return new OrderItemsType(this);
		}
	}

	public class OrderItemsType : ClassObject
	{
		internal OrderItemsType(OrderItemsTypes owner) : base(owner)
		{
		}

		public new OrderItemsTypes Classes => (OrderItemsTypes)base.Classes;
	}
}
