/*
 * An equipment entry with a settable name, amount and equipment reference object, plus a read-only
 * CatalogueAccessorieClass string.
 */
using SelroLia.DOCs.Technology.References;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalEquipmentParametersProvider : ITechnologicalObjectParametersProvider
	{
		string Name { get; set; }
		double Amount { get; set; }
		string CatalogueAccessorieClass { get; }
		TechnologicalEquipmentReferenceObject Equipment { get; set; }
    }
}
