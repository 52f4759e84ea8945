using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.References.Nomenclature.ProductOptions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Resources = SelroLia.DOCs.Resources;
	/// <summary>
	/// Объект справочника "Опции".
	/// </summary>
	public class ProductOptionsReferenceObject : SpecialReferenceObject<ProductOptionsReference>
	{
		/// <summary>
		/// Описывает коды строковых системных полей таблицы "Опции".
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Код строкового поля "Название".
			/// </summary>
			public static readonly Guid Name = new Guid("A4CC770C-7818-497C-A24A-115823ECB40E");

			/// <summary>
			/// Код строкового поля "Код".
			/// </summary>
			public static readonly Guid Code = new Guid("F5AD2563-9D77-42FE-AA3F-988E7CE77E61");

			/// <summary>
			/// Код полнотекстового поля "Комментарий".
			/// </summary>
			public static readonly Guid Comment = new Guid("0BED278B-61A8-4F02-9E75-AD5BE2D30AF3");

			/// <summary>
			/// Код поля со списком "Состояние".
			/// </summary>
			public static readonly Guid Status = new Guid("F16FD0E6-E0DF-4288-A7BA-B47EF9DB2559");

			/// <summary>
			/// Код поля со списком "Базовая/Несущественная".
			/// </summary>
			public static readonly Guid DefaultMajorMinor = new Guid("9EEC14E0-CBC8-4280-A077-BB892AD1CB0E");
		}

		/// <summary>
		/// Коды связей объектов
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Код обратной связи "Возможные значения опций/Опция" объекта "Опция"
			/// </summary>
			public static readonly Guid PossibleOptionValues = new Guid("F9963495-E0B9-459C-836E-A0F32ED5AD45");

			/// <summary>
			/// Код обратной связи "Опции таблицы опций/Опция" объекта "Опция"
			/// </summary>
			public static readonly Guid ProjectOptions = new Guid("E61F6966-C035-4F8A-86EC-FC7A7A4FBCC4");
		}

		/// <summary>
		/// Проверяет возможность удаления объекта и удаляет связанные возможные значения опции.
		/// </summary>
		/// <returns></returns>
		protected override bool OnDeleting()
		{
			// An option used by any options table cannot be deleted. The message lists the
			// distinct products that own those tables.
			if(!ProjectOptions.IsEmpty())
			{
				string linkedProducts = GetLinkedProductList(out int linkedProductCount);
				// More than one product selects the plural message. Code fills the first
				// placeholder.
				throw new InvalidOperationException(string.Format(linkedProductCount > 1
					? Resources.Strings.Messages.CannotDeleteProductOptionsFromProductListError
					: Resources.Strings.Messages.CannotDeleteProductOptionsFromProductError, Code, linkedProducts));
			}

			// Possible values are deleted before the base deletion, so no value is left pointing
			// at a removed option.
			SelroLia.DOCs.Model.References.Reference.Delete(PossibleOptionValues);
			return base.OnDeleting();
		}

		/// <summary>
		/// Проверяет уникальность кода перед сохранением объекта
		/// </summary>
		/// <returns></returns>
		protected override bool OnSaving()
		{
			ParameterGroup group = Reference.ParameterGroup;
			using(Filter filter = new Filter(group.ReferenceInfo))
			{
				// Looks for another object with the same code. The Guid term excludes this object,
				// so saving it again does not count as a duplicate.
				filter.Terms.AddTerm(group[FieldKeys.Code], ComparisonOperator.Equal, Code);
				filter.Terms.AddTerm(group.Parameters.Find(SystemParameterType.Guid), ComparisonOperator.NotEqual, Guid);
				if(Reference.Find(filter).Count > 0)
					throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ReferenceAlreadyContainsObjectWithCodeError, Reference.Name, Code));

				return base.OnSaving();
			}
		}

		private string GetLinkedProductList(out int linkedProductCount)
		{
			StringBuilder productList = CacheStringBuilder.GetBuilder();
			linkedProductCount = 0;
			// Table entries without a set or a configuration object are skipped. Distinct lists
			// each product once even if several tables use the option.
			foreach(ReferenceObject configurationObject in ProjectOptions
				.Where(o => o.OptionsTableSets?.ConfigurationManagerObject != null)
				.Select(o => o.OptionsTableSets.ConfigurationManagerObject)
				.Distinct())
			{
				productList.Append(string.Format("'{0}', ", configurationObject));
				++linkedProductCount;
			}

			// For example "'A', 'B', " is trimmed to "'A', 'B',", and then the final comma is
			// removed, giving "'A', 'B'".
			return productList.TrimEnd().Replace(",", "", productList.Length - 1, 1).ToString();
		}

		internal ProductOptionsReferenceObject(ProductOptionsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Возвращает класс, к которому принадлежит объект.
		/// </summary>
		public new ProductOptionsType Class => (ProductOptionsType)base.Class;

		/// <summary>
		/// Возвращает параметр "Название".
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Возвращает параметр "Код".
		/// </summary>
		public string Code => ((StringParameter)this[FieldKeys.Code]).Value;

		/// <summary>
		/// Возвращает параметр "Комментарий".
		/// </summary>
		public string Comment => ((StringParameter)this[FieldKeys.Comment]).Value;

		/// <summary>
		/// Возвращает параметр "Состояние".
		/// </summary>
		public OptionStatus Status => (OptionStatus)this[FieldKeys.Status].Value;

		/// <summary>
		/// Базовая/несущественная опция по умолчанию.
		/// </summary>
		public DefaultProductOptionKind DefaultMajorMinor => (DefaultProductOptionKind)this[FieldKeys.DefaultMajorMinor].Value;

		/// <summary>
		/// Возможные значения опции.
		/// </summary>
		public ReferenceObjectCollection PossibleOptionValues => Links.ToMany[RelationKeys.PossibleOptionValues].Objects;

		/// <summary>
		/// Опции таблицы опций.
		/// </summary>
		public IEnumerable<ProjectOptionsReferenceObject> ProjectOptions => Links.ToMany[RelationKeys.ProjectOptions].Objects.OfType<ProjectOptionsReferenceObject>();

		/// <summary>
		/// Добавляет объект в коллекцию "Возможные значения опции".
		/// </summary>
		/// <param name="newLinkedObject">Добавляемый объект.</param>
		/// <returns>Существующий объект или добавленный объект записанный в базу данных.</returns>
		public ReferenceObject AddPossibleOptionValues(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.PossibleOptionValues, newLinkedObject);
		}

		/// <summary>
		/// Удаляет объект из коллекции "Возможные значения опции".
		/// </summary>
		/// <param name="linkedObject">Удаляемый объект.</param>
		/// <returns><c>true</c> - объект был успешно удален, <c>false</c> - объект не был удален, так как в данном объекте нет соответствующей связи.</returns>
		public bool RemovePossibleOptionValues(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.PossibleOptionValues, linkedObject);
		}
	}
}
