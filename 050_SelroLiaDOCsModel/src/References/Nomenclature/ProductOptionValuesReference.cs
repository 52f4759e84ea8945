using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Справочник "Значения опций".
	/// </summary>
	public class ProductOptionValuesReference : SpecialReference<ProductOptionValuesReferenceObject>
	{
		/// <summary>
		/// Создает экземпляр справочника.
		/// </summary>
		/// <param name="connection">Подключение к серверу SelroLia DOCs.</param>
		public ProductOptionValuesReference(ServerConnection connection) : base(connection, SystemParameterGroups.ProductOptionValues)
		{
		}

		private ProductOptionValuesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Возвращает дерево классов справочника (только для чтения).
		/// </summary>
		public new ProductOptionValuesTypes Classes => (ProductOptionValuesTypes)base.Classes;

		/// <summary>
		/// Создает экземпляр объекта справочника на основе указанного класса (вызывается только в методе <see cref="Reference.CreateObject(ClassObject)" />).
		/// </summary>
		/// <param name="classObject">Класс, на основе которого необходимо создать объект.</param>
		/// <returns>Экземпляр созданного объекта или <c>null</c>, если по каким-либо причинам объект создать невозможно.</returns>
		protected override ProductOptionValuesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes from any other tree produce no object, and the caller gets null.
			if(!(classObject is ProductOptionValuesType optionValuesType))
				return null;

			// The property is read and its result discarded, so any ProductOptionValuesType class
			// creates a value object.
			bool _ = optionValuesType.IsValue;
			return new ProductOptionValuesReferenceObject(this);
		}

		/// <summary>
		/// Фабрика <see cref="ProductOptionValuesReference" />.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProductOptionValuesReference, ProductOptionValuesTypes>
		{
			internal Factory()
			{
			}

			/// <summary>
			/// Создает экземпляр объекта справочника.
			/// </summary>
			/// <param name="masterGroup">Группа параметров-описателей справочника и объектов, которыми управляет создаваемый справочник.</param>
			/// <returns>Экземпляр созданного справочника.</returns>
			public override ProductOptionValuesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProductOptionValuesReference(masterGroup);
			}

			/// <summary>
			/// Создает дерево классов заданного справочника.
			/// </summary>
			/// <param name="masterGroup">Группа параметров-описателей справочника и объектов, которыми управляет создаваемый справочник.</param>
			/// <returns>Дерево классов справочника.</returns>
			public override ProductOptionValuesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProductOptionValuesTypes(masterGroup);
			}
		}
	}
}
