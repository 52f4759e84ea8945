/*
 * Lists the object types that have built-in support. Members count from zero in declaration order,
 * while Custom is set explicitly to -1, outside that range.
 */
namespace SelroLia.Model.Technology.Macros.ObjectModel.Types
{
	public enum TechnologicalDefaultSupportedType
	{
		TechnologicalProcess,
		TechnologicalOperation,
		TechnologicalStep,
		TechnologicalInputDialog,
		TechnologicalMaterial,
		TechnologicalEquipment,
		TechnologicalInstruction,
		TechnologicalWorker,
		TechnologicalParameter,
		ProcessingMode,
		TechnologicalElement,
		PieceSelection,
		Custom = -1
	}
}
