using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.CommodityMaterialUnits
{
	/// <summary>
	/// Единицы измерения оборотного ресурса: набор единиц (OptionsUnits) ресурса.
	/// </summary>
	public class CommodityMaterialUnitsReference : SpecialReference<CommodityMaterialUnitsReferenceObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на CommodityMaterialUnitsReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<CommodityMaterialUnitsReference, CommodityMaterialUnitsTypes>
		{
			internal Factory()
			{
			}

			public override CommodityMaterialUnitsReference CreateReference(ParameterGroup masterGroup)
			{
				return new CommodityMaterialUnitsReference(masterGroup);
			}

			public override CommodityMaterialUnitsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new CommodityMaterialUnitsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника CommodityMaterialUnitsReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("9e5d4a4f-3e4e-561a-a4d2-f4f79457f0bb");

		private CommodityMaterialUnitsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new CommodityMaterialUnitsTypes Classes => (CommodityMaterialUnitsTypes)base.Classes;

		protected override CommodityMaterialUnitsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is CommodityMaterialUnitsType ? new CommodityMaterialUnitsReferenceObject(this) : null;
		}
	}
}
