/*
 * Class node of the manufacture-route tree; ManufactureRouteReference creates a RouteNodeObject
 * only for classes of this type.
 */
using SelroLia.DOCs.Model.Classes;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufactureRoute
{
	public class ManufactureRouteType : ClassObject
	{
		internal ManufactureRouteType(ManufactureRouteTypes owner) : base(owner)
		{
		}

		public new ManufactureRouteTypes Classes => (ManufactureRouteTypes)base.Classes;

		public bool IsRouteNodeObject => IsInherit(ManufactureRouteTypes.Keys.RouteNodeObject);
	}
}
