/*
 * Class tree of the computations reference, built from a parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TechnologicalComputations
{
	public class TechnologicalComputationsTypes : SpecialClassTree<TechnologicalComputationsType>
	{
		internal TechnologicalComputationsTypes(ParameterGroup group)
			: base(group)
		{ }

		/// <summary>
		/// The class guid is ignored: every class becomes a TechnologicalComputationsType.
		/// </summary>
		protected override TechnologicalComputationsType CreateClassObject(Guid classGuid)
		{
			return new TechnologicalComputationsType(this);
		}
	}
}
