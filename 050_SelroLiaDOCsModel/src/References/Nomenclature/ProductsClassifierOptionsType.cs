/*
 * Class node of the classifier options class tree. IsOption uses the base IsInherit check against
 * the Option key Guid.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierOptionsType : ClassObject
	{
		internal ProductsClassifierOptionsType(ProductsClassifierOptionsTypes owner)
			: base(owner)
		{
		}

		public new ProductsClassifierOptionsTypes Classes => (ProductsClassifierOptionsTypes)base.Classes;

		public bool IsOption => IsInherit( ProductsClassifierOptionsTypes.Keys.Option );
	}
}
