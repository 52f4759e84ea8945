/*
 * Class tree for the manufacture-route reference: the base tree builds each class node through
 * CreateClassObject, and RouteNodeObject finds the route-node class by its fixed GUID key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufactureRoute
{
	public class ManufactureRouteTypes : SpecialClassTree<ManufactureRouteType>
	{
		public class Keys
		{
			public static readonly Guid RouteNodeObject = new Guid("1bad90b9-4bb1-5c3c-9568-0cc092a85317");
		}

		internal ManufactureRouteTypes(ParameterGroup group) : base(group)
		{
		}

		public ManufactureRouteType RouteNodeObject => Find(Keys.RouteNodeObject);

		protected override ManufactureRouteType CreateClassObject(Guid classGuid)
		{
			// classGuid is ignored, so every class gets a ManufactureRouteType node.
			return new ManufactureRouteType(this);
		}
	}
}
