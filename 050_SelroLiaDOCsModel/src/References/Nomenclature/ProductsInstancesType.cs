using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Класс объекта справочника "Экземпляры изделий".
	/// </summary>
	public class ProductsInstancesType : ClassObject
	{
		internal ProductsInstancesType(ProductsInstancesTypes owner) : base(owner)
		{
		}

		public new ProductsInstancesTypes Classes => (ProductsInstancesTypes)base.Classes;

		/// <summary>
		/// Проверяет, принадлежит ли класс разделу "Экземпляр изделия".
		/// </summary>
		public bool IsProductInstance => IsInherit(ProductsInstancesTypes.Keys.ProductInstance);
	}
}
