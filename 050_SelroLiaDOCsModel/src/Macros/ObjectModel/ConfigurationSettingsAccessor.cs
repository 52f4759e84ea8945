/*
 * Exposes a ConfigurationSettings object to macro code as filter properties: product, design
 * context, date, active structure, product categories and revision-selection terms. Every member
 * reads or writes the wrapped settings directly and keeps no state of its own. Getters wrap
 * reference objects in RefObj/RefObjList (English members) or Объект/Объекты (Russian members),
 * using the shared MacroContext. Setters take the wrapper's Object and cast it with as. The
 * English and Russian members are pairs over the same settings fields, so a change made through
 * one is seen through the other.
 */
using System;
using System.Collections.Generic;
using ConfigurationSettings = SelroLia.DOCs.Model.References.ConfigurationSettings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Groups;
using SelroLia.DOCs.Model.References.General;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Model.References.Search;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public class ConfigurationSettingsAccessor : MarshalByRefObject
	{
		/// <summary>
		/// Both properties are assigned before Register(this) runs, so the context receives an
		/// accessor whose settings and context are already set.
		/// </summary>
		internal ConfigurationSettingsAccessor(ConfigurationSettings configurationSettings, MacroContext context)
		{
			ConfigurationSettings = configurationSettings;

			Context = context;
			Context.Register(this);
		}

		/// <summary>
		/// Passed to every RefObj, RefObjList, Объект and Объекты wrapper created below, so those
		/// wrappers share this accessor's macro context.
		/// </summary>
		protected internal MacroContext Context { get; }

		/// <summary>
		/// Factory signature taking the same two arguments as the constructor; the constraint
		/// limits T to this class or its subclasses.
		/// </summary>
		protected internal delegate T CreateInstanceDelegate<T>(ConfigurationSettings configurationSettings, MacroContext context) where T : ConfigurationSettingsAccessor;

		/// <summary>
		/// Every member except ToString dereferences this without a null check, so a null settings
		/// object makes them throw NullReferenceException.
		/// </summary>
		internal ConfigurationSettings ConfigurationSettings { get; }

		#region Кросс-доменный вызов

		/// <summary>
		/// Returning null gives the remoting proxy an infinite lease, so the object is not released
		/// while a caller in another AppDomain still holds a reference.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}

		#endregion


		#region Неявные преобразования

		/// <summary>
		/// Falls back to an empty string when no settings object is held.
		/// </summary>
		public override string ToString()
		{
			return ConfigurationSettings?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// The conversion calls ToString on its argument, so converting a null accessor throws
		/// NullReferenceException rather than yielding null.
		/// </summary>
		public static implicit operator String(ConfigurationSettingsAccessor configurationSettingsAccessor)
		{
			return configurationSettingsAccessor.ToString();
		}

		#endregion

		#region Макрообертки (англ)

		#region Свойства (англ)

		/// <summary>
		/// This flag is stored apart from Product; assigning Product does not change it.
		/// </summary>
		[Info(Language.EN, "Apply Product Filter")]
		public Boolean ApplyProduct
		{
			get
			{
				return ConfigurationSettings.ApplyProductFilter;
			}

			set
			{
				ConfigurationSettings.ApplyProductFilter = value;
			}
		}

		[Info(Language.EN)]
		public RefObj Product
		{
			get
			{
				// The current product is wrapped afresh on each read, together with this
				// accessor's context.
				return RefObj.CreateInstance(ConfigurationSettings.Product, Context);
			}

			set
			{
				// Because of the as cast, a wrapper around an object of another type stores null
				// instead of throwing. A null wrapper throws because its Object property is read
				// directly.
				ConfigurationSettings.Product = value.Object as ProductsClassifierReferenceObject;
			}
		}

		[Info(Language.EN, "Apply Design Context Filter")]
		public Boolean ApplyDesignContext
		{
			get
			{
				return ConfigurationSettings.ApplyDesignContext;
			}

			set
			{
				ConfigurationSettings.ApplyDesignContext = value;
			}
		}

		[Info(Language.EN)]
		public RefObj DesignContext
		{
			get
			{
				return RefObj.CreateInstance(ConfigurationSettings.DesignContext, Context);
			}

			set
			{
				ConfigurationSettings.DesignContext = value.Object as DesignContextObject;
			}
		}

		[Info(Language.EN, "Apply Date")]
		public Boolean ApplyDate
		{
			get
			{
				return ConfigurationSettings.ApplyDate;
			}

			set
			{
				ConfigurationSettings.ApplyDate = value;
			}
		}

		/// <summary>
		/// The getter reads FilterDate while the setter writes Date, so the value read back comes
		/// from a different settings member than the one assigned.
		/// </summary>
		[Info(Language.EN, "Date")]
		public DateTime? Date
		{
			get
			{
				return ConfigurationSettings.FilterDate;
			}
			set
			{
				ConfigurationSettings.Date = value;
			}
		}

		[Info(Language.EN, "Active Structure")]
		public RefObj ActiveStructure
		{
			get
			{
				// Wraps the settings' current structure type for macro use.
				return RefObj.CreateInstance(ConfigurationSettings.ActiveStructure, Context);
			}

			set
			{
				// Objects that are not structure-type objects are stored as null.
				ConfigurationSettings.ActiveStructure = value.Object as StructureTypesReferenceObject;
			}
		}

		[Info(Language.EN, "Visible Structures")]
		[Obsolete("Use ActiveStructure instaed")]
		public RefObjList VisibleStructures
		{
			get
			{
				// Always null; macro code reading this must handle a null list.
				return null;
			}
		}

		[Obsolete("Use ActiveStructure instaed")]
		[Info(Language.EN, "Editable Structures")]
		public RefObjList EditableStructures
		{
			get
			{
				// Always null, like VisibleStructures.
				return null;
			}
		}

		#endregion

		#region Методы (англ)

		[Obsolete("Use ActiveStructure instaed")]
		[Info(Language.EN, "Add Structure")]
		public void AddStructure(RefObj structure, Boolean editable = false)
		{

		}

		[Obsolete("Use ActiveStructure instaed")]
		[Info(Language.EN, "Remove Structure")]
		public void RemoveStructure(RefObj structure)
		{

		}

		#endregion

		/// <summary>
		/// Switches the category filter on or off; the category list itself is kept in
		/// ConfigurationSettings.Categories.
		/// </summary>
		[Info(Language.EN, "Apply Categories")]
		public bool ApplyCategories
		{
			get
			{
				return ConfigurationSettings.ApplyCategoriesFilter;
			}
			set
			{
				ConfigurationSettings.ApplyCategoriesFilter = value;
			}
		}

		[Info(Language.EN, "Show All Categories")]
		public bool ShowAllCategories
		{
			get
			{
				// Reads the Categories sub-object; it is dereferenced without a check, like the
				// settings object.
				return ConfigurationSettings.Categories.ShowAllCategories;
			}
			set
			{
				ConfigurationSettings.Categories.ShowAllCategories = value;
			}
		}

		[Info(Language.EN, "Show Empty Categories")]
		public bool ShowEmptyCategories
		{
			get
			{
				return ConfigurationSettings.Categories.ShowEmptyCategories;
			}
			set
			{
				ConfigurationSettings.Categories.ShowEmptyCategories = value;
			}
		}

		[Info(Language.EN, "Categories")]
		public RefObjList Categories
		{
			get
			{
				// Read-only property; change the category set through AddCategory and
				// RemoveCategory.
				return RefObjList.CreateInstance(ConfigurationSettings.Categories.ProductCategories, Context);
			}
		}

		[Info(Language.EN, "Add Category")]
		public void AddCategory(RefObj category)
		{
			// A wrapper whose object is not a category adds null to the collection, because of the
			// as cast.
			ConfigurationSettings.Categories.ProductCategories.Add(category.Object as CategoriesReferenceObject);
		}


		[Info(Language.EN, "Remove Category")]
		public void RemoveCategory(RefObj category)
		{
			// Same cast as AddCategory, so a non-category object passes null to Remove.
			ConfigurationSettings.Categories.ProductCategories.Remove(category.Object as CategoriesReferenceObject);
		}

		/// <summary>
		/// Maps to the settings' ApplyTerms flag, which is stored separately from the terms object.
		/// </summary>
		[Info(Language.EN, "Apply Select Revisions Terms")]
		public bool ApplySelectRevisionsTerms
		{
			get
			{
				return ConfigurationSettings.ApplyTerms;
			}
			set
			{
				ConfigurationSettings.ApplyTerms = value;
			}
		}

		[Info(Language.EN, "Select Revisions Terms Object")]
		public RefObj SelectRevisionsTermsObject
		{
			get
			{
				return RefObj.CreateInstance(ConfigurationSettings.SelectRevisionsTermsObject, Context);
			}
			set
			{
				// Objects that are not filter-group objects are stored as null.
				ConfigurationSettings.SelectRevisionsTermsObject = value.Object as ReferenceFiltersGroupObject;
			}
		}

		[Info(Language.EN, "Select Revisions Terms")]
		public string SelectRevisionsTerms
		{
			get
			{
				// Read-only text form of the terms; a null SelectRevisionsTerms throws here.
				return ConfigurationSettings.SelectRevisionsTerms.ToString();
			}
		}

		#endregion

		#region Макрообертки (рус)

		#region Свойства (рус)

		/// <summary>
		/// The Russian members mirror the English ones above, and each Info Key names the matching
		/// English member.
		/// </summary>
		[Info(Language.RU, "Применить изделие", Key = "ApplyProduct")]
		public Boolean ПрименитьИзделие
		{
			get
			{
				return ConfigurationSettings.ApplyProductFilter;
			}

			set
			{
				ConfigurationSettings.ApplyProductFilter = value;
			}
		}

		[Info(Language.RU, "Изделие", Key = "Product")]
		public Объект Изделие
		{
			get
			{
				// Wraps the product in Объект rather than RefObj, again with this accessor's
				// context.
				return Объект.CreateInstance(ConfigurationSettings.Product, Context);
			}

			set
			{
				ConfigurationSettings.Product = value.Object as ProductsClassifierReferenceObject;
			}
		}

		[Info(Language.RU, "Применить контекст проектирования", Key = "ApplyDesignContext")]
		public Boolean ПрименитьКонтекстПроектирования
		{
			get
			{
				return ConfigurationSettings.ApplyDesignContext;
			}

			set
			{
				ConfigurationSettings.ApplyDesignContext = value;
			}
		}

		[Info(Language.RU, "Контекст проектирования", Key = "DesignContext")]
		public Объект КонтекстПроектирования
		{
			get
			{
				return Объект.CreateInstance(ConfigurationSettings.DesignContext, Context);
			}

			set
			{
				ConfigurationSettings.DesignContext = value.Object as DesignContextObject;
			}
		}

		[Info(Language.RU, "Применить дату", Key = "ApplyDate")]
		public Boolean ПрименитьДату
		{
			get
			{
				return ConfigurationSettings.ApplyDate;
			}

			set
			{
				ConfigurationSettings.ApplyDate = value;
			}
		}

		[Info(Language.RU, "Дата", Key = "Date")]
		public DateTime? Дата
		{
			get
			{
				// Same pairing as Date: the value is read from FilterDate but written to Date.
				return ConfigurationSettings.FilterDate;
			}
			set
			{
				ConfigurationSettings.Date = value;
			}
		}

		[Info(Language.RU, "Активный тип структуры", Key = "ActiveStructure")]
		public Объект АктивныйТипСтруктуры
		{
			get
			{
				return Объект.CreateInstance(ConfigurationSettings.ActiveStructure, Context);
			}

			set
			{
				ConfigurationSettings.ActiveStructure = value.Object as StructureTypesReferenceObject;
			}
		}

		[Info(Language.RU, "Отображаемые структуры")]
		[Obsolete("Используйте АктивныйТипСтруктуры")]
		public Объекты ОтображаемыеСтруктуры
		{
			get
			{
				// Always null, like its English counterpart.
				return null;
			}
		}

		[Info(Language.RU, "Редактируемые структуры")]
		[Obsolete("Используйте АктивныйТипСтруктуры")]
		public Объекты РедактируемыеСтруктуры
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Методы (рус)

		[Info(Language.RU, "Добавить структуру")]
		[Obsolete("Используйте АктивныйТипСтруктуры")]
		public void ДобавитьСтруктуру(Объект структура, Boolean editable = false)
		{

		}

		[Info(Language.RU, "Удалить структуру")]
		[Obsolete("Используйте АктивныйТипСтруктуры")]
		public void УдалитьСтруктуру(Объект структура)
		{

		}

		#endregion


		[Info(Language.RU, "Применить категории", Key = "ApplyCategories")]
		public bool ПрименитьКатегории
		{
			get
			{
				return ConfigurationSettings.ApplyCategoriesFilter;
			}
			set
			{
				ConfigurationSettings.ApplyCategoriesFilter = value;
			}
		}

		[Info(Language.RU, "Все категории", Key = "ShowAllCategories")]
		public bool ВсеКатегории
		{
			get
			{
				return ConfigurationSettings.Categories.ShowAllCategories;
			}
			set
			{
				ConfigurationSettings.Categories.ShowAllCategories = value;
			}
		}

		[Info(Language.RU, "Объекты без категорий", Key = "ShowEmptyCategories")]
		public bool ОбъектыБезКатегорий
		{
			get
			{
				return ConfigurationSettings.Categories.ShowEmptyCategories;
			}
			set
			{
				ConfigurationSettings.Categories.ShowEmptyCategories = value;
			}
		}

		[Info(Language.RU, "Категории", Key = "Categories")]
		public Объекты Категории
		{
			get
			{
				// Returns an Объекты wrapper over the same ProductCategories collection that the
				// English Categories property wraps.
				return Объекты.CreateInstance(ConfigurationSettings.Categories.ProductCategories, Context);
			}
		}

		[Info(Language.RU, "Добавить категорию", Key = "AddCategory")]
		public void ДобавитьКатегорию(Объект category)
		{
			// A wrapper whose object is not a category adds null to the collection.
			ConfigurationSettings.Categories.ProductCategories.Add(category.Object as CategoriesReferenceObject);
		}


		[Info(Language.RU, "Удалить категорию", Key = "RemoveCategory")]
		public void УдалитьКатегорию(Объект category)
		{
			ConfigurationSettings.Categories.ProductCategories.Remove(category.Object as CategoriesReferenceObject);
		}

		[Info(Language.RU, "Применить условия выбора ревизий", Key = "ApplySelectRevisionsTerms")]
		public bool ПрименитьУсловияВыбораРевизий
		{
			get
			{
				return ConfigurationSettings.ApplyTerms;
			}
			set
			{
				ConfigurationSettings.ApplyTerms = value;
			}
		}

		/// <summary>
		/// The display text stays in English although the attribute is tagged Russian.
		/// </summary>
		[Info(Language.RU, "Select Revisions Terms Object", Key = "SelectRevisionsTermsObject")]
		public Объект ОбъектУсловийВыбораРевизий
		{
			get
			{
				return Объект.CreateInstance(ConfigurationSettings.SelectRevisionsTermsObject, Context);
			}
			set
			{
				ConfigurationSettings.SelectRevisionsTermsObject = value.Object as ReferenceFiltersGroupObject;
			}
		}

		[Info(Language.RU, "Условия выбора ревизий", Key = "SelectRevisionsTerms")]
		public string УсловияВыбораРевизий
		{
			get
			{
				// Read-only text form of the terms, as in SelectRevisionsTerms.
				return ConfigurationSettings.SelectRevisionsTerms.ToString();
			}
		}

		#endregion
	}
}
