namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект справочника "Экземпляры изделий" (серийный номер изделия).
	/// </summary>
	public class ProductsInstancesReferenceObject : SpecialReferenceObject<ProductsInstancesReference>
	{
		internal ProductsInstancesReferenceObject(ProductsInstancesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Класс объекта.
		/// </summary>
		public new ProductsInstancesType Class => (ProductsInstancesType)base.Class;
	}
}
