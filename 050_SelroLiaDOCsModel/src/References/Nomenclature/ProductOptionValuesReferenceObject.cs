using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Resources = SelroLia.DOCs.Resources;
	/// <summary>
	/// Объект справочника "Значения опций".
	/// </summary>
	public class ProductOptionValuesReferenceObject : SpecialReferenceObject<ProductOptionValuesReference>
	{
		/// <summary>
		/// Описывает коды системных полей объекта "Значение опции".
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Код строкового поля "Значение".
			/// </summary>
			public static readonly Guid Value = new Guid("D9AD0B51-351C-4D16-A455-CA96A9C21D83");

			/// <summary>
			/// Код поля "Изображение".
			/// </summary>
			public static readonly Guid Image = new Guid("AC7AAE1A-5265-4E5F-9094-8CA45B6FD04D");

			/// <summary>
			/// Код строкового поля "Комментарий".
			/// </summary>
			public static readonly Guid Comment = new Guid("5C2F764C-C83B-48AF-BC52-D385627C5D64");

			/// <summary>
			/// Код строкового поля "Код".
			/// </summary>
			public static readonly Guid Code = new Guid("BE2B7087-A11F-4D92-8852-92037C90C90F");

			/// <summary>
			/// Код поля со списком "Состояние".
			/// </summary>
			public static readonly Guid Status = new Guid("F655B303-55E5-4E2A-954B-38B3EA7EB515");
		}

		/// <summary>
		/// Коды связей объекта "Значение опции".
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Код связи "Опция" объекта "Значения опций".
			/// </summary>
			public static readonly Guid Option = new Guid("F9963495-E0B9-459C-836E-A0F32ED5AD45");

			/// <summary>
			/// Код обратной связи "Значения опций таблицы/Значение опции" объекта "Значение опции".
			/// </summary>
			public static readonly Guid ProjectOptionValues = new Guid("21883A64-808D-4F9E-B30F-9DB064E9FA98");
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
				// Code must be unique among values. The Guid term excludes this object so that
				// re-saving it passes.
				filter.Terms.AddTerm(group[FieldKeys.Code], ComparisonOperator.Equal, Code);
				filter.Terms.AddTerm(group.Parameters.Find(SystemParameterType.Guid), ComparisonOperator.NotEqual, Guid);
				// The search runs through the connection's ProductOptionValues catalog rather than
				// through Reference.
				if(Reference.Connection.References.ProductOptionValues.Find(filter).Count > 0)
					throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ReferenceAlreadyContainsObjectWithCodeError, Reference.Name, Code));

				return base.OnSaving();
			}
		}

		/// <summary>
		/// Проверяет возможность удаления объекта.
		/// </summary>
		/// <returns></returns>
		protected override bool OnDeleting()
		{
			// A value used in any options table blocks deletion. The message names the owning
			// products.
			if(!ProjectOptionValues.IsEmpty())
			{
				string linkedProducts = GetLinkedProductList(out int linkedProductCount);
				throw new InvalidOperationException(string.Format(linkedProductCount > 1
					? Resources.Strings.Messages.CannotDeleteProductOptionValuesFromProductListError
					: Resources.Strings.Messages.CannotDeleteProductOptionValuesFromProductError, Code, linkedProducts));
			}

			return base.OnDeleting();
		}

		private string GetLinkedProductList(out int linkedProductCount)
		{
			StringBuilder productList = CacheStringBuilder.GetBuilder();
			linkedProductCount = 0;
			foreach(ReferenceObject configurationObject in ProjectOptionValues
				.Where(v => v.OptionsTableSet?.ConfigurationManagerObject != null)
				.Select(o => o.OptionsTableSet.ConfigurationManagerObject)
				.Distinct())
			{
				productList.Append(string.Format("'{0}', ", configurationObject));
				++linkedProductCount;
			}

			// For example "'A', " is trimmed and its last comma removed, giving "'A'".
			return productList.TrimEnd().Replace(",", "", productList.Length - 1, 1).ToString();
		}

		internal ProductOptionValuesReferenceObject(ProductOptionValuesReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Возвращает класс, к которому принадлежит объект.
		/// </summary>
		public new ProductOptionValuesType Class => (ProductOptionValuesType)base.Class;

		/// <summary>
		/// Возвращает параметр "Значение".
		/// </summary>
		public StringParameter Value => (StringParameter)this[FieldKeys.Value];

		/// <summary>
		/// Возвращает параметр "Изображение".
		/// </summary>
		public ImageParameter Image => (ImageParameter)this[FieldKeys.Image];

		/// <summary>
		/// Возвращает параметр "Комментарий".
		/// </summary>
		public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];

		/// <summary>
		/// Возвращает параметр "Код".
		/// </summary>
		public string Code => ((StringParameter)this[FieldKeys.Code]).Value;

		/// <summary>
		/// Возвращает параметр "Состояние".
		/// </summary>
		public OptionStatus Status => (OptionStatus)this[FieldKeys.Status].Value;

		/// <summary>
		/// Опция, к которой относится значение.
		/// </summary>
		public ProductOptionsReferenceObject Option
		{
			get { return GetObject(RelationKeys.Option) as ProductOptionsReferenceObject; }
			// Setting the option changes the link to the parent option.
			set { SetLinkedObject(RelationKeys.Option, value); }
		}

		/// <summary>
		/// Значения опций таблицы, соответствующих значению опции.
		/// </summary>
		public IEnumerable<ProjectOptionValuesReferenceObject> ProjectOptionValues => Links.ToMany[RelationKeys.ProjectOptionValues].Objects.OfType<ProjectOptionValuesReferenceObject>();
	}
}
