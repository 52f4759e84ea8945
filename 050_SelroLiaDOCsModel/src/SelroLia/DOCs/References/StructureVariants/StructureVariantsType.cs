/*
 * Class node of the structure variant tree, typed to its owning StructureVariantsTypes and able to
 * tell whether it inherits the StructureVariant class.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.StructureVariants
{
	#nullable enable
	public class StructureVariantsType : ClassObject
	{
		public new StructureVariantsTypes Classes => (StructureVariantsTypes) base.Classes;

		public Boolean IsStructureVariant => IsInherit(StructureVariantsTypes.Keys.StructureVariant);

		internal StructureVariantsType(StructureVariantsTypes owner)
			: base(owner)
		{
		}
	}
}
