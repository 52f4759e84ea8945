/*
 * Class tree of the commodity-material units reference; it makes a CommodityMaterialUnitsType for
 * each class and looks one class up by a fixed key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.CommodityMaterialUnits
{
	public class CommodityMaterialUnitsTypes : SpecialClassTree<CommodityMaterialUnitsType>
	{
		public class Keys
		{
			public static readonly Guid CommodityMaterialUnitsObject = new Guid("e5bed630-a105-5c07-b0bc-ec032b81afed");
		}

		internal CommodityMaterialUnitsTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Looked up through Find by the fixed key.
		/// </summary>
		public CommodityMaterialUnitsType CommodityMaterialUnitsObject => Find(Keys.CommodityMaterialUnitsObject);

		/// <summary>
		/// The GUID is not used: every class, whatever its key, gets the same type.
		/// </summary>
		protected override CommodityMaterialUnitsType CreateClassObject(Guid classGuid)
		{
			return new CommodityMaterialUnitsType(this);
		}
	}
}
