using System;
using System.Linq;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Units
{
	/// <summary>
	/// Вид величины (класс справочника "Единицы измерения").
	/// </summary>
	public class UnitType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal UnitType(UnitTypes owner)
			: base(owner)
		{
		}

		public new UnitTypes Classes => (UnitTypes)base.Classes;

		/// <summary>
		/// Возвращает базовую единицу вида — единицу с коэффициентом пересчета 1, или <c>null</c>.
		/// </summary>
		public Unit GetBaseUnit()
		{
			return Classes.Owner.ReferenceInfo.CreateReference()
				.Find(new[] { this })
				.OfType<Unit>()
				.FirstOrDefault(unit => unit.Coefficient.Value == 1d);
		}
	}

	/// <summary>
	/// Дерево видов величин справочника "Единицы измерения".
	/// </summary>
	public class UnitTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<UnitType>
	{
		internal UnitTypes(ParameterGroup group)
			: base(group)
		{
		}

		protected override UnitType CreateClassObject(Guid classGuid)
		{
			return new UnitType(this);
		}
	}
}
