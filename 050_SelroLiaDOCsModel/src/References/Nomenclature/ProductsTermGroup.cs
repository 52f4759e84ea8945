using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Группа элементов отбора с указанием продуктов потребителей опций
	/// </summary>
	public class ProductsTermGroup : TermGroup
	{
		/// <summary>
		/// Создает новый экземпляр класса <see cref="ProductsTermGroup"/>.
		/// </summary>
		public ProductsTermGroup() : base()
		{
			// Products in this group are alternatives, so a match on any one is enough. Both
			// constructors set Or.
			LogicalOperator = LogicalOperator.Or;
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="ProductsTermGroup" />.
		/// </summary>
		/// <param name="filter">Объект, которому будет принадлежать группа элементов отбора.</param>
		public ProductsTermGroup(OptionsFilter filter) : base(filter)
		{
			LogicalOperator = LogicalOperator.Or;
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="ProductsTermGroup" /> на основе существующего объекта.
		/// </summary>
		/// <param name="source">Существующий объект.</param>
		/// <param name="owner">Объект, которому будет принадлежать создаваемая группа элементов отбора.</param>
		protected ProductsTermGroup(ProductsTermGroup source, TermGroup owner) : base(source, owner)
		{
			// The clone shares the same list instance, so adding or removing products in one group
			// affects the other.
			Products = source.Products;
		}

		#region Properties
		/// <summary>
		/// Получение объекта соединения по вложенности.
		/// </summary>
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// Изделия для отборов аспектов связности (справочник)
		/// </summary>
		public List<ProductsClassifierReferenceObject> Products { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Создает копию данной <see cref="ProductsTermGroup" />.
		/// </summary>
		/// <returns>Копию данной <see cref="ProductsTermGroup" />.</returns>
		public override TermGroupItem Clone(TermGroup owner)
		{
			return new ProductsTermGroup(this, owner);
		}

		/// <summary>
		/// Текстовое представление текущего объекта.
		/// </summary>
		public override string ToString()
		{
			// With no products the text is "Для всех изделий". For example, with products A and B
			// it is "Для изделий: A, B".
			return Products?.Any() != true ? "Для всех изделий" : string.Format("Для изделий: {0}", string.Join(", ", Products));
		}

		/// <summary>
		/// Добавляет в строиель ToString часть, отвечающую за представление имени текущего элемента отбора.
		/// </summary>
		/// <param name="builder">Построитель, в который необходимо добавить представление имени текущего элемента отбора.</param>
		protected override void AppendGroupName(StringBuilder builder)
		{
			builder.AppendFormat("{0} ", ToString());
		}
		#endregion

		/// <summary>
		/// Строит строковое представление логического оператора и помещает его в строитель
		/// </summary>
		/// <param name="builder">Построитель, в который добавляется строковое представление логического оператора.</param>
		/// <param name="offset">Смещение строкового представления элемента отбора, если текущий элемент отбора является первым в группе.</param>
		internal override void AppendLogicalOperator(StringBuilder builder, string offset)
		{
			// Only a line break is written. No operator word appears between the products line and
			// what follows.
			builder.AppendLine();
		}

		/// <summary>
		/// Извлекает из указанной XML-вершины компонента типизированного списка.
		/// </summary>
		/// <param name="reader">Читатель XML - определяет текущую позицию в XML-файле.</param>
		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			// Needed before DeserializeProduct, which finds products through this connection.
			Connection = reader.GetConnection();

			string products = reader.GetAttribute("Products");
			if(!string.IsNullOrEmpty(products))
			{
				// The attribute holds comma-separated Guids. An entry that does not parse becomes
				// a null in the list, keeping its position.
				var productGuids = products.Split(',');
				List<ProductsClassifierReferenceObject> productList = new List<ProductsClassifierReferenceObject>();
				foreach(var item in productGuids)
					productList.Add(DeserializeProduct(item));

				Products = productList;
			}
		}

		/// <summary>
		/// Записывает компонент типизированного списка в XML-документ.
		/// </summary>
		/// <param name="writer">Объект, предназначенный для записи XML-представления текущего объекта.</param>
		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// A null or empty list writes no attribute, so on reading Products stays null, meaning
			// all products.
			if(Products.IsNullOrEmpty())
				return;

			// Products are written as a comma-separated list of Guids, matching the Split(',') in
			// ReadXml.
			writer.WriteAttributeString("Products", string.Join(",", Products.Select(p => SerializeObject(p))));
		}

		private string SerializeObject(object value)
		{
			if(value is ReferenceObject referenceObject)
				return referenceObject.SystemFields.Guid.ToString();
			return string.Empty;
		}

		private ProductsClassifierReferenceObject DeserializeProduct(string value)
		{
			if(Guid.TryParse(value, out Guid guid))
				return Connection.ReferenceCatalog.Find(SystemParameterGroups.ProductsClassifier).CreateReference().Find(guid) as ProductsClassifierReferenceObject;
			return null;
		}
	}
}
