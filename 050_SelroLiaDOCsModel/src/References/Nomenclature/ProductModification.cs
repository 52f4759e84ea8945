namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект классификатора изделий: Модификация изделия.
	/// </summary>
	public class ProductModification : ProductsClassifierReferenceObject
	{
		internal ProductModification(ProductsClassifierReference reference) : base(reference)
		{
		}
	}
}
