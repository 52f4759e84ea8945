namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект классификатора изделий: Проект.
	/// </summary>
	public class Project : ProductsClassifierReferenceObject
	{
		internal Project(ProductsClassifierReference reference) : base(reference)
		{
		}
	}
}
