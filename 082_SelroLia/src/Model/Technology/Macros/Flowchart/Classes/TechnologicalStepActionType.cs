/*
 * Lists the step fields, collections and children a flowchart action can target; values are
 * implicit and zero-based.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalStepActionType
	{
		Version,
		Instructions,
		Materials,
		Order,
		Operation,
		Equipments,
		Parameters,
		Parameter,
		ProcessingModes,
		AdditionalTime,
		Text,
		TextTemplate,
		BaseTime,
		Sketch
	}
}
