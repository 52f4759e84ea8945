/*
 * Lists the operation fields and child collections a flowchart action can target. Values are
 * implicit, counting from zero in declaration order, so inserting a member shifts every later
 * value.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalOperationActionType
	{
		Version,
		Instructions,
		Workers,
		Code,
		Koid,
		Materials,
		Name,
		Order,
		Equipments,
		Steps,
		Step,
		NCProgram,
		ProductionUnits,
		Workplace,
		TechnologicalProcess,
		PrepTime,
		PieceTime,
		Area,
		Shop,
		Sketch
	}
}
