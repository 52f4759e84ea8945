using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.OptionsUnits;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.CommodityMaterialUnits
{
	/// <summary>
	/// Единицы измерения оборотного ресурса: его единицы (OptionsUnits), из них базовая – с
	/// коэффициентом 1. Идентификатор связи – этой сборки (см. README).
	/// </summary>
	public class CommodityMaterialUnitsReferenceObject : SpecialReferenceObject<CommodityMaterialUnitsReference>
	{
		public class RelationKeys
		{
			public static readonly Guid Units = new Guid("b25b463c-a88a-5ef1-a985-91e4a3ff7403");
		}

		internal CommodityMaterialUnitsReferenceObject(CommodityMaterialUnitsReference reference) : base(reference)
		{
		}

		public new CommodityMaterialUnitsType Class => (CommodityMaterialUnitsType)base.Class;

		/// <summary>
		/// Единицы ресурса.
		/// </summary>
		public IEnumerable<ReferenceObject> UnitsCollection => Links.ToMany[RelationKeys.Units].Objects;

		/// <summary>
		/// Базовая единица: та, в которой количество переводится в базовое с коэффициентом 1.
		/// </summary>
		public OptionsUnitsReferenceObject GetBaseUnit()
		{
			return UnitsCollection.OfType<OptionsUnitsReferenceObject>()
				.FirstOrDefault(unit => Math.Abs(unit.Coefficient.Value - 1) < double.Epsilon);
		}
	}
}
