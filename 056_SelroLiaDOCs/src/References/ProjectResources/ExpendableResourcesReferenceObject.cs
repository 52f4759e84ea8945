/*
 * Models an expendable project resource that converts quantities to and from its base unit and
 * checks that parent-child hierarchy links join resources with compatible units. CreateParentLink,
 * CreateChildLink, OnSaving and OnSave all go through ValidateParentChildUnits, which throws when
 * AllowHierarhyLink rejects the pair. The two link-creation overrides run the check only when the
 * other side is also an expendable resource and this object has no pending changes.
 * AllowHierarhyLink accepts two base units that are the same object or that share the same
 * standard unit.
 */
namespace SelroLia.DOCs.References.ProjectResources
{
	using System;
	using System.Linq;

	using Common.Extensions;

	using Model;
	using Model.Parameters;
	using Model.References;

	using OptionsUnits;

	using Resources.ProjectManagement;

	/// <summary>
	/// Объект справочника «Ресурсы проекта» класса «Оборотный ресурс».
	/// </summary>
	public class ExpendableResourcesReferenceObject : ProjectResourcesReferenceObject
	{
		/// <summary>
		/// Получает значение в базовой размерности.
		/// </summary>
		/// <param name="value">Значение в текущей размерности.</param>
		/// <param name="unitObject">Текущая размерность.</param>
		/// <returns>Значение в базовой размерности.</returns>
		internal double GetValueInBaseUnit(double value, ReferenceObject unitObject)
		{
			// If the unit or this resource's UnitsLink is missing, the value comes back unchanged,
			// so 5 stays 5.
			if (unitObject == null || UnitsLink == null)
			{
				return value;
			}

			var unit = unitObject as OptionsUnitsReferenceObject;
			if (unit == null)
			{
				return value;
			}

			// For example, a coefficient of 1000 and a value of 2.5 give 2500.
			return unit.Coefficient.Value * value;
		}

		/// <summary>
		/// Получает коэффициент пересчета из базовой размерности.
		/// </summary>
		/// <param name="unitObject">Текущая размерность.</param>
		/// <returns>Коэффициент пересчета из базовой размерности.</returns>
		internal double GetBackwardCoefficient(ReferenceObject unitObject)
		{
			var unit = unitObject as OptionsUnitsReferenceObject;
			// A unit that is missing or has a coefficient no larger than double.Epsilon in
			// magnitude returns 0 instead of dividing by zero.
			if (unit == null || !(Math.Abs(unit.Coefficient.Value) > double.Epsilon))
			{
				return 0;
			}

			// This is the reciprocal used by GetValueInBaseUnit: a coefficient of 1000 gives
			// 0.001.
			return 1 / unit.Coefficient.Value;
		}

		/// <inheritdoc/>
		public override ComplexHierarchyLink CreateParentLink(ReferenceObject parentObject)
		{
			var resourceParent = parentObject as ExpendableResourcesReferenceObject;
			// Non-expendable parents and objects with pending changes skip the unit check and go
			// straight to the base link creation.
			if (resourceParent == null || IsChanged)
			{
				return base.CreateParentLink(parentObject);
			}

			this.ValidateParentUnits(resourceParent);
			return base.CreateParentLink(parentObject);
		}

		/// <inheritdoc/>
		public override ComplexHierarchyLink CreateChildLink(ReferenceObject childObject)
		{
			var resourceChild = childObject as ExpendableResourcesReferenceObject;
			if (resourceChild == null || IsChanged)
			{
				return base.CreateChildLink(childObject);
			}

			// Here this object is the parent, and the new child is checked against it.
			ValidateParentChildUnits(this, resourceChild);
			return base.CreateChildLink(childObject);
		}

		/// <inheritdoc/>
		protected override bool OnSaving()
		{
			// Every expendable parent is checked before saving, and a mismatch throws and stops
			// the save.
			this.Parents.OfType<ExpendableResourcesReferenceObject>().ForEach(this.ValidateParentUnits);
			return base.OnSaving();
		}

		/// <inheritdoc/>
		protected override void OnSave(bool isAdded)
		{
			// The same parent check runs again during the save itself.
			this.Parents.OfType<ExpendableResourcesReferenceObject>().ForEach(this.ValidateParentUnits);
			base.OnSave(isAdded);
		}

		private void ValidateParentUnits(ExpendableResourcesReferenceObject resourceParent)
		{
			ValidateParentChildUnits(resourceParent, this);
		}

		private static void ValidateParentChildUnits(ExpendableResourcesReferenceObject parent,
			ExpendableResourcesReferenceObject child)
		{
			if (!AllowHierarhyLink(parent, child))
			{
				throw new Exception(Texts.UnitsDoNotMatchError);
			}
		}

		public static bool AllowHierarhyLink(ExpendableResourcesReferenceObject parent,
			ExpendableResourcesReferenceObject child)
		{
			// Each side needs a commodity material unit link with a base unit, or the link is
			// refused.
			var unit1 = (parent.UnitsLink as CommodityMaterialUnits.CommodityMaterialUnitsReferenceObject)?.GetBaseUnit();
			if (unit1 == null)
			{
				return false;
			}

			var unit2 = (child.UnitsLink as CommodityMaterialUnits.CommodityMaterialUnitsReferenceObject)?.GetBaseUnit();
			if (unit2 == null)
			{
				return false;
			}

			// Base units with the same Guid are always compatible.
			if (unit1.SystemFields.Guid == unit2.SystemFields.Guid)
			{
				return true;
			}

			// Different base units still match when both point to the same standard unit, and a
			// missing standard unit on either side refuses the link.
			var standartUnitLink = unit1.StandartUnitLink;
			var unitLink = unit2.StandartUnitLink;
			if (standartUnitLink == null || unitLink == null)
			{
				return false;
			}

			return unitLink.SystemFields.Guid == standartUnitLink.SystemFields.Guid;
		}

		/// <summary>
		/// Объект справочника «Ресурсы проекта» класса «Оборотный ресурс»
		/// </summary>
		/// <param name="reference">Ссылка на справочник</param>
		internal ExpendableResourcesReferenceObject(ProjectResourcesReference reference)
			: base(reference)
		{
		}
	}

}
