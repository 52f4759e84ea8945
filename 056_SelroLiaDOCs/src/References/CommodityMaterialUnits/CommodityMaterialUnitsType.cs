/*
 * Class of an object in the commodity-material units reference, made by the
 * CommodityMaterialUnitsTypes tree.
 */
using SelroLia.DOCs.Model.Classes;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.CommodityMaterialUnits
{
	public class CommodityMaterialUnitsType : ClassObject
	{
		internal CommodityMaterialUnitsType(CommodityMaterialUnitsTypes owner) : base(owner)
		{
		}

		public new CommodityMaterialUnitsTypes Classes => (CommodityMaterialUnitsTypes)base.Classes;

		/// <summary>
		/// Tests this class with IsInherit against the tree's CommodityMaterialUnitsObject key.
		/// </summary>
		public bool IsCommodityMaterialUnitsObject => IsInherit(CommodityMaterialUnitsTypes.Keys.CommodityMaterialUnitsObject);
	}
}
