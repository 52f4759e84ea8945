/*
 * Class node of the classifier actions class tree, exposing its owning tree typed as
 * ProductsClassifierActionsTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierActionsType : ClassObject
	{
		internal ProductsClassifierActionsType(ProductsClassifierActionsTypes owner)
			: base(owner)
		{
		}

		public new ProductsClassifierActionsTypes Classes => (ProductsClassifierActionsTypes)base.Classes;
	}
}
