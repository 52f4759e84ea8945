/*
 * Lists the processing-mode fields a flowchart action targets: unit, value and name.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum ProcessingModeActionType
	{
		Unit,
		Value,
		Name
	}
}
