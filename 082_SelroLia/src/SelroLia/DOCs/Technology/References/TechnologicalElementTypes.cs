/*
 * Class tree of the technological elements reference.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalElementTypes : SpecialClassTree<TechnologicalElementType>
	{
		internal TechnologicalElementTypes(ParameterGroup group)
			: base(group)
		{ }

		/// <summary>
		/// The class guid is ignored: every class becomes a TechnologicalElementType.
		/// </summary>
		protected override TechnologicalElementType CreateClassObject(Guid classGuid)
		{
			return new TechnologicalElementType(this);
		}
	}
}
