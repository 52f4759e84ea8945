using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Дерево классов справочника "Справочник.Значения опций".
	/// </summary>
	public class ProductOptionValuesTypes : SpecialClassTree<ProductOptionValuesType>
	{
		internal ProductOptionValuesTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Описывает кода системных классов у справочника "Значения опций".
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Код системного класса "Значение опции".
			/// </summary>
			public static readonly Guid Value = new Guid("A3D7E021-9549-48FC-AD94-D76C38AB3B9A");
		}

		/// <summary>
		/// Класс "Значение опции".
		/// </summary>
		public ProductOptionValuesType Value => Find(Keys.Value);

		/// <summary>
		/// Создает объект класса дерева классов.
		/// </summary>
		/// <param name="classGuid">Уникальный идентификатор класса объекта справочника.</param>
		/// <returns>Созданный объект класса <see cref="ClassObject" />.</returns>
		protected override ProductOptionValuesType CreateClassObject(Guid classGuid)
		{
			// Every class Guid produces the same type.
			return new ProductOptionValuesType(this);
		}
	}
}
