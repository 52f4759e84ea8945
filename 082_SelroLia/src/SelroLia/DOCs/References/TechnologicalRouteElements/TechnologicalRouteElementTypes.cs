/*
 * Class tree of the route elements reference, built from a parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TechnologicalRouteElements
{
	public class TechnologicalRouteElementTypes : SpecialClassTree<TechnologicalRouteElementType>
	{
		internal TechnologicalRouteElementTypes(ParameterGroup group)
			: base(group)
		{ }

		/// <summary>
		/// The class guid is ignored: every class becomes a TechnologicalRouteElementType.
		/// </summary>
		protected override TechnologicalRouteElementType CreateClassObject(Guid classGuid)
		{
			return new TechnologicalRouteElementType(this);
		}
	}
}
