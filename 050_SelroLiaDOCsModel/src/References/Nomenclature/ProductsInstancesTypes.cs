using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Дерево классов справочника "Экземпляры изделий".
	/// </summary>
	public class ProductsInstancesTypes : SpecialClassTree<ProductsInstancesType>
	{
		internal ProductsInstancesTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Коды системных классов; свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Класс "Экземпляр изделия".
			/// </summary>
			public static readonly Guid ProductInstance = new Guid("0A56E75D-E985-51EF-B256-E8896C1A28EF");
		}

		/// <summary>
		/// Класс "Экземпляр изделия".
		/// </summary>
		public ProductsInstancesType ProductInstance => Find(Keys.ProductInstance);

		protected override ProductsInstancesType CreateClassObject(Guid classGuid)
		{
			return new ProductsInstancesType(this);
		}
	}
}
