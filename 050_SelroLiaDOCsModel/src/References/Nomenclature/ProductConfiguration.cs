namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект классификатора изделий: Конфигурация изделия.
	/// </summary>
	public class ProductConfiguration : ProductsClassifierReferenceObject
	{
		internal ProductConfiguration(ProductsClassifierReference reference) : base(reference)
		{
		}
	}
}
