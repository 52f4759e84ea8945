/*
 * A material entry with a settable name, cost, utilization factor, consumption rate, workpiece
 * mass and size, and integer counts for rationing and parts per workpiece. The consumption unit
 * and supplier are read-only.
 */
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalMaterialParametersProvider : ITechnologicalObjectParametersProvider
	{
		string Name { get; set; }
		double CostPerPart { get; set; }
		double UtilizationFactor { get; set; }
		double ConsumptionRate { get; set; }
		double WorkpieceMass { get; set; }
		/// <summary>
		/// WorkpieceLenght keeps this spelling, and TechnologicalMaterialActionType uses the same
		/// member name.
		/// </summary>
		double WorkpieceLenght { get; set; }
		double WorkpieceWidth { get; set; }
		int UnitRationing { get; set; }
		int NumberOfPartsProducedFromWorkpiece { get; set; }
		Unit ConsumptionRateUnit { get; }
		UserReferenceObject Supplier { get; }
    }
}
