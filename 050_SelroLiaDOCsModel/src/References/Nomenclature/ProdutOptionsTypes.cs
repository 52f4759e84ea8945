using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Дерево классов справочника "Справочник.Список опций".
	/// </summary>
	public class ProdutOptionsTypes : SpecialClassTree<ProductOptionsType>
	{
		internal ProdutOptionsTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Описывает кода системных классов деревер классов "Опции".
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Код системного класса "Опция".
			/// </summary>
			public static readonly Guid Option = new Guid("F008DCA9-0808-45AA-A062-8D98C26EB522");
		}

		/// <summary>
		///Класс "Опция".
		/// </summary>
		public ProductOptionsType Option => Find(Keys.Option);

		/// <summary>
		/// Создает объект класса дерева классов.
		/// </summary>
		/// <param name="classGuid">Уникальный идентификатор класса объекта справочника.</param>
		/// <returns>Созданный объект класса <see cref="ClassObject" />.</returns>
		protected override ProductOptionsType CreateClassObject(Guid classGuid)
		{
			// Every Guid in this tree produces the same type, so the class key only decides
			// identity, not the type.
			return new ProductOptionsType(this);
		}
	}
}
