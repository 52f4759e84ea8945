/*
 * Adds to the order object one settable department link, read with GetObject and written with
 * SetLinkedObject under its relation key.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Orders
{
	public class InternalOrderObject : OrderObject
	{
		internal InternalOrderObject(OrdersReference reference) : base(reference)
		{
		}

		public ReferenceObject OrderDepartmentLink
		{
			get { return GetObject(RelationKeys.OrderDepartmentLink); }
			set { SetLinkedObject(RelationKeys.OrderDepartmentLink, value); }
		}
	}
}
