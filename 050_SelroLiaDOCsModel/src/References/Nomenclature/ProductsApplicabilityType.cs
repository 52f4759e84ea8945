/*
 * Class node of the products applicability class tree; each flag asks the base IsInherit check
 * about one Guid from ProductsApplicabilityTypes.Keys, so all four can be true together.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsApplicabilityType : ClassObject
	{
		internal ProductsApplicabilityType(ProductsApplicabilityTypes owner)
			: base(owner)
		{
		}

		public new ProductsApplicabilityTypes Classes => (ProductsApplicabilityTypes)base.Classes;

		public bool IsInterval => IsInherit(ProductsApplicabilityTypes.Keys.Interval);

		public bool IsConditions => IsInherit(ProductsApplicabilityTypes.Keys.Conditions);

		public bool IsBaseApplicability => IsInherit(ProductsApplicabilityTypes.Keys.BaseApplicability);

		public bool IsModifiedApplicability => IsInherit(ProductsApplicabilityTypes.Keys.ModifiedApplicability);
	}
}
