/*
 * Class node of the resource-units tree; OptionsUnitsReference creates OptionsUnitsReferenceObject
 * items only for classes of this type.
 */
using SelroLia.DOCs.Model.Classes;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.OptionsUnits
{
	public class OptionsUnitsType : ClassObject
	{
		internal OptionsUnitsType(OptionsUnitsTypes owner) : base(owner)
		{
		}

		public new OptionsUnitsTypes Classes => (OptionsUnitsTypes)base.Classes;

		public bool IsOptionsUnitsObject => IsInherit(OptionsUnitsTypes.Keys.OptionsUnitsObject);
	}
}
