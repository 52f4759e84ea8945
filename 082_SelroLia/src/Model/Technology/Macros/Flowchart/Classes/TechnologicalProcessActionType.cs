/*
 * Lists the process fields, collections and single children a flowchart action can target.
 * Operations and Operation, and Parameters and Parameter, come as plural and singular pairs.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalProcessActionType
	{
		Version,
		ProducedDSE,
		Instructions,
		RefPackageNum,
		DocPackageNum,
		Letter,
		DseMass,
		Materials,
		Name,
		Denotation,
		AmountAtLaunch,
		Operations,
		Operation,
		Equipments,
		ProductionUnit,
		SumPieceTime,
		SumPrepTime,
		Sketch,
		Parameters,
		Parameter
	}
}
