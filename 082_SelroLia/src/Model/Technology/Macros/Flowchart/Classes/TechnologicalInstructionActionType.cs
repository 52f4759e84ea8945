/*
 * Lists the two instruction fields a flowchart action targets: text and code.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalInstructionActionType
	{
		Text,
		Code
	}
}
