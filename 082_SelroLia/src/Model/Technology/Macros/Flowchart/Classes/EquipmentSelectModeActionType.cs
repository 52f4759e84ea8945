/*
 * Names two equipment-selection modes for flowchart actions: Object and Filter.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum EquipmentSelectModeActionType
	{
		Object,
		Filter
	}
}
