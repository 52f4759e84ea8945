/*
 * Lists the equipment fields that a flowchart action can target.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalEquipmentActionType
	{
		Amount,
		Name,
		CatalogueEquipmentClass
	}
}
