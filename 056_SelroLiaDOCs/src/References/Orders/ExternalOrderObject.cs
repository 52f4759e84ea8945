/*
 * Adds to the order object two settable links, to an organization and to a contract; each is read
 * with GetObject and written with SetLinkedObject under its own relation key.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Orders
{
	public class ExternalOrderObject : OrderObject
	{
		internal ExternalOrderObject(OrdersReference reference) : base(reference)
		{
		}

		public ReferenceObject OrderOrganizationLink
		{
			get { return GetObject(RelationKeys.OrderOrganizationLink); }
			set { SetLinkedObject(RelationKeys.OrderOrganizationLink, value); }
		}

		public ReferenceObject OrderContractLink
		{
			get { return GetObject(RelationKeys.OrderContractLink); }
			set { SetLinkedObject(RelationKeys.OrderContractLink, value); }
		}
	}
}
