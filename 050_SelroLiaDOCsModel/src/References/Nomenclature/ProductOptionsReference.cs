using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Справочник "Опции".
	/// </summary>
	public class ProductOptionsReference : SpecialReference<ProductOptionsReferenceObject>
	{
		/// <summary>
		/// Возвращает коллекцию объектов справочника "Опции". Окончательная загрузка может быть отложена.
		/// </summary>
		/// <remarks>
		/// При первом обращении отложенная загрузка будет получена со связанными возможными значениями.
		/// </remarks>
		public new IList<ProductOptionsReferenceObject> AllOptions
		{
			// Only the first access before loading triggers the load. Later calls return the
			// cached collection.
			get
			{
				if(Objects.State == LoadState.Loaded)
					return Objects;

				// Первый раз подгружаем с возможными значениями
				LoadOptionsWithValues();

				return Objects;
			}
		}

		/// <summary>
		/// Производит отложенную загрузку объектов справочника "Опции" с возможными значениями
		/// </summary>
		private void LoadOptionsWithValues()
		{
			// Skips the relation fill when there are no objects, so an empty catalog makes no
			// extra request.
			if(Objects.AsList.Any())
			{
				var loadSettings = new LoadSettings(ParameterGroup);
				loadSettings.AddParameters(ProductOptionsReferenceObject.FieldKeys.Name);
				// Loads each option's possible values together with their Value field in the same
				// fill, so reading them later needs no per-option request.
				loadSettings.AddRelation(ProductOptionsReferenceObject.RelationKeys.PossibleOptionValues)
					.AddParameters(ProductOptionValuesReferenceObject.FieldKeys.Value);

				RelationTree.Fill(Objects, loadSettings, true, false);
			}
		}
		private ProductOptionsReference(ParameterGroup masterGroup) : base(masterGroup)
		{

		}

		/// <summary>
		/// Возвращает дерево классов справочника (только для чтения).
		/// </summary>
		public new ProdutOptionsTypes Classes => (ProdutOptionsTypes)base.Classes;

		/// <summary>
		/// Создает экземпляр объекта справочника на основе указанного класса (вызывается только в методе <see cref="M:SelroLia.DOCs.Model.References.Reference.CreateObject(SelroLia.DOCs.Model.Classes.ClassObject)" />).
		/// </summary>
		/// <param name="classObject">Класс, на основе которого необходимо создать объект.</param>
		/// <returns>Экземпляр созданного объекта или <c>null</c>, если по каким-либо причинам объект создать невозможно.</returns>
		protected override ProductOptionsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes from any other tree produce no object, and the caller gets null.
			if(!(classObject is ProductOptionsType optionsType))
				return null;

			// The property is read and its result discarded, so every ProductOptionsType class
			// creates an option object.
			bool _ = optionsType.IsOption;
			return new ProductOptionsReferenceObject(this);
		}

		/// <summary>
		/// Фабрика <see cref="ProductOptionsReference" />.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProductOptionsReference, ProdutOptionsTypes>
		{
			internal Factory()
			{
			}

			/// <summary>
			/// Получает значение, указывающее является ли справочник статическим.
			/// </summary>
			public override bool IsStatic => true;

			/// <summary>
			/// Создает экземпляр объекта справочника.
			/// </summary>
			/// <param name="masterGroup">Группа параметров-описателей справочника и объектов, которыми управляет создаваемый справочник.</param>
			/// <returns>Экземпляр созданного справочника.</returns>
			public override ProductOptionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProductOptionsReference(masterGroup);
			}

			/// <summary>
			/// Создает дерево классов заданного справочника.
			/// </summary>
			/// <param name="masterGroup">Группа параметров-описателей справочника и объектов, которыми управляет создаваемый справочник.</param>
			/// <returns>Дерево классов справочника.</returns>
			public override ProdutOptionsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProdutOptionsTypes(masterGroup);
			}
		}
	}
}
