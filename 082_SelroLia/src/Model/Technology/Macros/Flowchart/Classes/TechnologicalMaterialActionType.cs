/*
 * Lists the material fields a flowchart action can target; each member matches a property of
 * ITechnologicalMaterialParametersProvider.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalMaterialActionType
	{
		WorkpieceLenght,
		ConsumptionRateUnit,
		UnitRationing,
		NumberOfPartsProducedFromWorkpiece,
		UtilizationFactor,
		WorkpieceMass,
		Name,
		ConsumptionRate,
		Supplier,
		CostPerPart,
		WorkpieceWidth
	}
}
