namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект классификатора изделий: Изделие.
	/// </summary>
	public class Product : ProductsClassifierReferenceObject
	{
		internal Product(ProductsClassifierReference reference) : base(reference)
		{
		}
	}
}
