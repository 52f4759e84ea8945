/*
 * Ways a manufacture position is obtained: produced, in cooperation, or purchased; Produce is
 * zero, the default.
 */
using SelroLia.DOCs.Model.Classes.Describing;
using SelroLia.DOCs.Model.References.BillsOfMaterials;
using SelroLia.DOCs.Referencing.ManufacturingSpecification.ManufacturingStages;

namespace SelroLia.DOCs.References.ManufacturePositions
{
	public enum ManufacturePositionObtainings
	{
		Produce = 0,
		InCooperation = 1, 
		Purchase = 2
	}
}
