/*
 * Class tree of the element parameters reference, built from a parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalElementParameterTypes : SpecialClassTree<TechnologicalElementParameterType>
	{
		internal TechnologicalElementParameterTypes(ParameterGroup group)
			: base(group)
		{ }

		/// <summary>
		/// The class guid is ignored: every class becomes a TechnologicalElementParameterType.
		/// </summary>
		protected override TechnologicalElementParameterType CreateClassObject(Guid classGuid)
		{
			return new TechnologicalElementParameterType(this);
		}
	}
}
