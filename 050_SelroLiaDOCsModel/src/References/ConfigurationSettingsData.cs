/*
 * Stores the default configuration settings as an XML-serializable record and converts between
 * that record and live ConfigurationSettings objects. ConfigurationSettingsContainer exposes the
 * record through its base settings container. Its getter and GetConfigurationSettingsAsync rebuild
 * settings from the stored data, and its setter flattens settings back into data.
 * ConfigurationSettingsData keeps each referenced object only as a Guid, alongside flags, numbers,
 * a date string and nested filter data. ConfigurationSettingsDataExtension does the work both
 * ways: the load methods resolve each Guid against references obtained from a ServerConnection,
 * dropping or defaulting what cannot be found, and GetConfigurationSettingsData replaces objects
 * with their Guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Configurators.Criterias;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.StructureVariants;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.References.Configurators;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Контейнер настроек конфигурации по умолчанию.
	/// </summary>
	public class ConfigurationSettingsContainer : SettingsContainer<ConfigurationSettingsData>
	{
		/// <summary>
		/// Connection passed to the conversion methods; it supplies the references used to resolve
		/// stored Guids and is also the value returned by Connection.
		/// </summary>
		private readonly ServerConnection _connection;

		/// <summary>
		/// Internal constructor, so code outside the assembly cannot create a container directly;
		/// the connection is kept for every later conversion.
		/// </summary>
		internal ConfigurationSettingsContainer( ServerConnection connection )
		{
			_connection = connection;
		}

		/// <summary>
		/// Получает или задаёт настройки конфигурации по умолчанию.
		/// </summary>
		/// <value>
		/// Настройки конфигурации по умолчанию.
		/// </value>
		public ConfigurationSettings ConfigurationSettings
		{
			get
			{
				// Data is read first and IsNew is tested afterwards, the same order as in
				// GetConfigurationSettingsAsync; while IsNew is true the property yields null
				// instead of settings built from the data.
				var data = Data;

				if ( IsNew )
					return null;

				// Each read builds a new ConfigurationSettings and performs reference lookups over
				// the connection, so a caller that needs the result repeatedly should keep it
				// rather than read the property again.
				return data.GetConfigurationSettings( _connection );
			}
			// Assignment converts the settings into a fresh ConfigurationSettingsData that holds
			// referenced objects only by Guid, so the getter later returns a rebuilt object, not
			// the one assigned.
			set { Data = value.GetConfigurationSettingsData(); }
		}

		/// <summary>
		/// Асинхронный вариант метода <see cref="ConfigurationSettingsContainer.ConfigurationSettings"/>
		/// </summary>
		public async Task<ConfigurationSettings> GetConfigurationSettingsAsync( CancellationToken token = default )
		{
			// ConfigureAwait(false) here and below keeps the continuations off the caller's
			// captured context.
			var data = await GetDataAsync( token ).ConfigureAwait( false );

			if ( IsNew )
				return null;

			// Same conversion as the property getter but with awaited lookups; the token is passed
			// on to each of them.
			return await data.GetConfigurationSettingsAsync( _connection, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Соединение с сервером.
		/// </summary>
		public override ServerConnection Connection
		{
			get { return _connection; }
		}

		/// <summary>
		/// Признак, что данные поддерживают представления. Если <c>false</c>, то таблица БД <c>SettingsViews</c> игнорируется.
		/// </summary>
		public override bool SupportsViews
		{
			get { return true; }
		}

		/// <summary>
		/// Интерфейс.
		/// </summary>
		public override string Interface
		{
			get { return "ConfigurationSettingsContainer"; }
		}

		/// <summary>
		/// Приложение.
		/// </summary>
		public override string Application
		{
			get { return "DOCs.Client"; }
		}
	}

	/// <summary>
	/// Serialized form of the settings: objects are kept as Guids and the date as a string, so the
	/// record can be written with XmlSerializer and resolved again against a server later.
	/// </summary>
	public class ConfigurationSettingsData
	{
		/// <summary>
		/// XmlSerializer needs this parameterless constructor, and elements missing from the XML
		/// keep the values set here, so an older record reads back with both category flags and
		/// ShowDeletedInDesignContextLinks true and with empty lists rather than null ones.
		/// </summary>
		public ConfigurationSettingsData()
		{
			ShowEmptyCategories = true;
			ShowAllCategories = true;
			// Kept non-null because the load methods enumerate ProductCategories and pass
			// OptionValues to Find without checking for null.
			ProductCategories = new List<Guid>();
			OptionValues = new List<Guid>();
			ShowDeletedInDesignContextLinks = true;
		}


		/// <summary>
		/// Получить или задать типовая конфигурация.
		/// </summary>
		[XmlElement]
		public Guid TypicalConfiguration { get; set; }

		/// <summary>
		/// Получить или задать изделие.
		/// </summary>
		[XmlElement]
		public Guid Product { get; set; }

		/// <summary>
		/// Условия (контексты) работы.
		/// </summary>
		[XmlElement]
		public Guid DesignContext { get; set; }

		/// <summary>
		/// Признак применения типового состава.
		/// </summary>
		[XmlElement]
		public bool ApplyStructureType { get; set; }

		/// <summary>
		/// Guid активного типового состава.
		/// </summary>
		[XmlElement]
		public Guid ActiveStructureTypeGuid { get; set; }

		/// <summary>
		/// Идентификаторы активных типовых составов.
		/// </summary>
		[XmlElement]
		[Obsolete( "Use ActiveStructureTypeGuid instead" )]
		public List<Guid> ActiveStructureTypes { get; set; }

		/// <summary>
		/// Идентификаторы типовых составов для отображения.
		/// </summary>
		[XmlElement]
		[Obsolete( "Use ActiveStructureTypeGuid instead" )]
		public List<Guid> DisplayStructureTypes { get; set; }

		/// <summary>
		/// Признак отображения связей с базовым (первым) составом.
		/// </summary>
		[XmlElement]
		[Obsolete( "Use ActiveStructureTypeGuid instead" )]
		public bool ShowBaseStructure { get; set; }

		/// <summary>
		/// Условие актуальности статусов.
		/// </summary>
		[XmlElement]
		public string StatusesDate { get; set; }

		/// <summary>
		/// Признак, что отображаются группы справочника Категории продукции без объектов.
		/// </summary>
		[XmlElement]
		public bool ShowEmptyCategories { get; set; }

		/// <summary>
		/// Признак, что отображаются все группы справочника Категории продукции.
		/// </summary>
		[XmlElement]
		public bool ShowAllCategories { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Тип изделия
		/// </summary>
		[XmlElement]
		public bool ApplyProductFilter { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Категории продукции
		/// </summary>
		[XmlElement]
		public bool ApplyCategoriesFilter { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Дополнительные условия
		/// </summary>
		[XmlElement]
		public bool ApplyTerms { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Актуальность документов на дату
		/// </summary>
		[XmlElement]
		public bool ApplyDate { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Проекты/условия (контексты) работы
		/// </summary>
		[XmlElement]
		public bool ApplyDesignContext { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Опции
		/// </summary>
		[XmlElement]
		public bool ApplyOptionValues { get; set; }

		/// <summary>
		/// Признак, что показывать связи с удаленными документами
		/// </summary>
		[XmlElement]
		public bool ShowDeletedInDesignContextLinks { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Версия изделия
		/// </summary>
		[XmlElement]
		public bool ApplyProductDesignNumber { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Версия исполнения изделия
		/// </summary>
		[XmlElement]
		public bool ApplyProductVersionNumber { get; set; }

		/// <summary>
		/// Признак, что активирован фильтр: Варианты структуры
		/// </summary>
		[XmlElement]
		public bool ApplyStructureVariants { get; set; }

		/// <summary>
		/// Guids of product category objects; on load each is looked up separately, and any that
		/// are not found are left out of the result.
		/// </summary>
		[XmlElement]
		public List<Guid> ProductCategories { get; set; }

		/// <summary>
		/// Guid of a saved filter group; when it resolves on load, SelectRevisionsTerms is not
		/// applied.
		/// </summary>
		[XmlElement]
		public Guid SelectRevisionsTermsObject { get; set; }

		/// <summary>
		/// Inline filter terms, applied on load only when SelectRevisionsTermsObject does not
		/// resolve to a filter group.
		/// </summary>
		[XmlElement]
		public FilterDataCollection SelectRevisionsTerms { get; set; }

		/// <summary>
		/// Copied to and from the settings unchanged, as is ProductDesignNumber; both are 0 when
		/// saved from null settings.
		/// </summary>
		[XmlElement]
		public int ProductVersionNumber { get; set; }

		[XmlElement]
		public int ProductDesignNumber { get; set; }

		/// <summary>
		/// Guid of a product instance, resolved through the products instances reference on load.
		/// </summary>
		[XmlElement]
		public Guid SerialNumberGuid { get; set; }

		/// <summary>
		/// Guids of product option values; on load they are looked up in one call, and only results
		/// of type ProductOptionValuesReferenceObject are kept.
		/// </summary>
		[XmlElement]
		public List<Guid> OptionValues { get; set; }

		/// <summary>
		/// Guid of the configurator passed to GetConfigurationSettingsData, or Guid.Empty when none
		/// is passed.
		/// </summary>
		[XmlElement]
		public Guid ConfiguratorGuid { get; set; }

		/// <summary>
		/// When this is null on load, neither the variants nor ApplyStructureVariants are copied,
		/// so the settings keep their own values for both.
		/// </summary>
		[XmlElement]
		public StructureVariantFilterData StructureVariants { get; set; }

		/// <summary>
		/// Always set by GetConfigurationSettingsData, even when the settings passed in are null.
		/// </summary>
		[XmlElement]
		public CustomCriteriaValueData CustomCriteriaValueData { get; set; }
	}

	/// <summary>
	/// Holds both directions of the conversion; the two load methods follow the same steps, so a
	/// change to one has to be repeated in the other.
	/// </summary>
	public static class ConfigurationSettingsDataExtension
	{
		/// <summary>
		/// Resolves each stored Guid with synchronous lookups and copies the flags and numbers. A
		/// lookup that finds nothing, or finds an object of another type for an as cast, leaves
		/// that member null; only the active structure type falls back, to the base structure type.
		/// </summary>
		public static ConfigurationSettings GetConfigurationSettings( this ConfigurationSettingsData data, ServerConnection connection )
		{
			// Both of these references are located in the reference catalog by system parameter
			// group and then created; the others come from the connection or are constructed
			// directly.
			var typicalConfigurationSettingsReference = connection.ReferenceCatalog.Find( SystemParameterGroups.TypicalConfigurationSettings ).CreateReference();
			var productsReference = connection.ReferenceCatalog.Find( SystemParameterGroups.ProductsClassifier ).CreateReference();
			// Load settings are adjusted before any product is looked up through this reference.
			FillProductsLoadSettings( productsReference.LoadSettings );

			var structureTypesReference = connection.References.StructureTypes;
			var categoriesReference = new CategoriesReference( connection );
			var designContextsReference = new DesignContextsReference( connection );
			var searchQueryReference = new SearchQueryReference( connection );
			var optionValuesReference = connection.References.ProductOptionValues;
			var serialNumbersReference = connection.References.ProductsInstances;

			var configuration = new ConfigurationSettings( connection, structureTypesReference.BaseStructureType )
			{
				TypicalConfiguration = typicalConfigurationSettingsReference.Find( data.TypicalConfiguration ) as TypicalConfigurationSettingsObject,
				Product = productsReference.Find( data.Product ) as ProductsClassifierReferenceObject,
				DesignContext = designContextsReference.Find( data.DesignContext )
			};

			// A saved filter group takes precedence: the inline terms are copied only when the
			// group lookup gives null and terms were stored.
			configuration.SelectRevisionsTermsObject = searchQueryReference.Find( data.SelectRevisionsTermsObject ) as ReferenceFiltersGroupObject;
			if ( configuration.SelectRevisionsTermsObject == null && data.SelectRevisionsTerms != null )
				configuration.SelectRevisionsTerms = data.SelectRevisionsTerms;

			// Example: a record saved from settings without an active structure holds Guid.Empty;
			// if Find returns null for it, the base structure type becomes active.
			configuration.ActiveStructure = structureTypesReference.Find( data.ActiveStructureTypeGuid ) ??
				structureTypesReference.BaseStructureType;

			configuration.Categories.ShowAllCategories = data.ShowAllCategories;
			configuration.Categories.ShowEmptyCategories = data.ShowEmptyCategories;

			// Categories that are no longer found are dropped here, so saving these settings again
			// removes their Guids from the record.
			foreach (var guid in data.ProductCategories)
			{
				var reference = categoriesReference.Find( guid );

				if (reference != null)
					configuration.Categories.ProductCategories.Add( reference );
			}

			// StatusesDate holds either the today text or a date string, and Equals(object,
			// object) copes with a null value. The today text is kept as text; any other value
			// goes through DateTime.TryParse, and a null or unparseable value leaves Date
			// unchanged.
			if ( Equals( data.StatusesDate, Texts.TodayText ) )
				configuration.Date = data.StatusesDate;
			else
			{
				DateTime dateTime;
				if ( DateTime.TryParse( data.StatusesDate, out dateTime ) )
					configuration.Date = dateTime;
			}

			configuration.ApplyProductFilter = data.ApplyProductFilter;
			configuration.ApplyCategoriesFilter = data.ApplyCategoriesFilter;
			configuration.ApplyTerms = data.ApplyTerms;
			configuration.ApplyDate = data.ApplyDate;
			configuration.ApplyDesignContext = data.ApplyDesignContext;
			configuration.ApplyOptionValues = data.ApplyOptionValues;
			configuration.ShowDeletedInDesignContextLinks = data.ShowDeletedInDesignContextLinks;
			configuration.ApplyProductDesignNumber = data.ApplyProductDesignNumber;
			configuration.ApplyProductVersionNumber = data.ApplyProductVersionNumber;
			configuration.ProductVersionNumber = data.ProductVersionNumber;
			configuration.ProductDesignNumber = data.ProductDesignNumber;
			configuration.SerialNumber = serialNumbersReference.Find( data.SerialNumberGuid );
			// OfType drops nulls and objects of other types from the lookup result, so
			// OptionValues contains only option values that were found.
			configuration.OptionValues = optionValuesReference.Find( data.OptionValues ).OfType<ProductOptionValuesReferenceObject>().ToList();

			if ( data.StructureVariants != null )
			{
				configuration.ApplyStructureVariants = data.ApplyStructureVariants;
				configuration.StructureVariants = new StructureVariantFilterData( data.StructureVariants );
			}

			// Stored custom criteria values are appended to the collection of the new
			// configuration, and the stored select-revisions criteria value replaces its current
			// one.
			if ( data.CustomCriteriaValueData != null )
			{
				configuration.CustomCriteriaValues.AddRange( data.CustomCriteriaValueData.CustomCriteriaValues );
				configuration.SelectRevisionsFilterCriteriaValue = data.CustomCriteriaValueData.SelectRevisionsFilterCriteriaValue;
			}
			return configuration;
		}

		/// <summary>
		/// Asynchronous counterpart of GetConfigurationSettings, with the same steps and results.
		/// References are created by type through CreateReferenceAsync instead of through the
		/// catalog, and each lookup is awaited with the token.
		/// </summary>
		public static async Task<ConfigurationSettings> GetConfigurationSettingsAsync( this ConfigurationSettingsData data, ServerConnection connection, CancellationToken token )
		{
			var typicalConfigurationSettingsReference = await connection.CreateReferenceAsync<TypicalConfigurationSettingsReference>( token ).ConfigureAwait( false );
			var productsReference = await connection.CreateReferenceAsync<ProductsClassifierReference>( token ).ConfigureAwait( false );
			FillProductsLoadSettings( productsReference.LoadSettings );

			var structureTypesReference = await connection.CreateReferenceAsync<SelroLia.DOCs.References.StructureTypes
				.StructureTypesReference>( token ).ConfigureAwait( false );
			var categoriesReference =
				await connection.CreateReferenceAsync<SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReference>( token ).ConfigureAwait( false );
			var designContextsReference =
				await connection.CreateReferenceAsync<SelroLia.DOCs.Model.References.Nomenclature.DesignContextsReference>( token ).ConfigureAwait( false );
			var searchQueryReference = await connection.CreateReferenceAsync<SearchQueryReference>( token ).ConfigureAwait( false );

			// Structure types are loaded here, before BaseStructureType is read for the
			// constructor and before the synchronous Find for the active structure below.
			await structureTypesReference.GetAllStructureTypesAsync( token ).ConfigureAwait( false );

			var optionValuesReference = await connection.CreateReferenceAsync<ProductOptionValuesReference>( token ).ConfigureAwait( false );
			var serialNumbersReference = await connection.CreateReferenceAsync<ProductsInstancesReference>( token ).ConfigureAwait( false );

			var configuration = new ConfigurationSettings( connection, structureTypesReference.BaseStructureType )
			{
				TypicalConfiguration = await typicalConfigurationSettingsReference.FindAsync( data.TypicalConfiguration,token ).ConfigureAwait(false) as TypicalConfigurationSettingsObject,
				Product = await productsReference.FindAsync( data.Product, token ).ConfigureAwait( false ) as ProductsClassifierReferenceObject,
				DesignContext = await designContextsReference.FindAsync( data.DesignContext,token ).ConfigureAwait(false)
			};

			configuration.SelectRevisionsTermsObject = await searchQueryReference.FindAsync( data.SelectRevisionsTermsObject, token ).ConfigureAwait( false ) as ReferenceFiltersGroupObject;
			if ( configuration.SelectRevisionsTermsObject == null && data.SelectRevisionsTerms != null )
				configuration.SelectRevisionsTerms = data.SelectRevisionsTerms;

			configuration.ActiveStructure = structureTypesReference.Find( data.ActiveStructureTypeGuid ) ??
				structureTypesReference.BaseStructureType;

			configuration.Categories.ShowAllCategories = data.ShowAllCategories;
			configuration.Categories.ShowEmptyCategories = data.ShowEmptyCategories;

			// One awaited lookup per Guid, in list order; option values further down are fetched
			// in a single call instead.
			foreach (var guid in data.ProductCategories)
			{
				var reference = await categoriesReference.FindAsync( guid, token ).ConfigureAwait( false );

				if (reference != null)
					configuration.Categories.ProductCategories.Add( reference );
			}

			if ( Equals( data.StatusesDate, Texts.TodayText ) )
				configuration.Date = data.StatusesDate;
			else
			{
				DateTime dateTime;
				if ( DateTime.TryParse( data.StatusesDate, out dateTime ) )
					configuration.Date = dateTime;
			}

			configuration.ApplyProductFilter = data.ApplyProductFilter;
			configuration.ApplyCategoriesFilter = data.ApplyCategoriesFilter;
			configuration.ApplyTerms = data.ApplyTerms;
			configuration.ApplyDate = data.ApplyDate;
			configuration.ApplyDesignContext = data.ApplyDesignContext;
			configuration.ApplyOptionValues = data.ApplyOptionValues;
			configuration.ShowDeletedInDesignContextLinks = data.ShowDeletedInDesignContextLinks;
			configuration.ApplyProductDesignNumber = data.ApplyProductDesignNumber;
			configuration.ApplyProductVersionNumber = data.ApplyProductVersionNumber;
			configuration.ProductVersionNumber = data.ProductVersionNumber;
			configuration.ProductDesignNumber = data.ProductDesignNumber;
			configuration.SerialNumber = await serialNumbersReference.FindAsync( data.SerialNumberGuid, token ).ConfigureAwait( false );
			configuration.OptionValues = ( await optionValuesReference
				.FindAsync( data.OptionValues, token: token ).ConfigureAwait(false)).OfType<ProductOptionValuesReferenceObject>().ToList();

			if ( data.StructureVariants != null )
			{
				configuration.ApplyStructureVariants = data.ApplyStructureVariants;
				configuration.StructureVariants = new StructureVariantFilterData( data.StructureVariants );
			}

			if ( data.CustomCriteriaValueData != null )
			{
				configuration.CustomCriteriaValues.AddRange( data.CustomCriteriaValueData.CustomCriteriaValues );
				configuration.SelectRevisionsFilterCriteriaValue = data.CustomCriteriaValueData.SelectRevisionsFilterCriteriaValue;
			}
			return configuration;
		}

		/// <summary>
		/// Changes the load settings only when the static ServerConnection.Callback is set: binary
		/// parameters are then loaded and the Image field is added to the fields to load. Otherwise
		/// the settings stay as they were.
		/// </summary>
		private static void FillProductsLoadSettings( LoadSettings loadSettings )
		{
			if (ServerConnection.Callback == null)
				return;

			loadSettings.LoadBinaryParameters = true;
			loadSettings.Add( ProductsClassifierReferenceObject.FieldKeys.Image );
		}

		/// <summary>
		/// Inverse of the load methods: each object becomes its Guid, and each flag or number is
		/// copied. The members tolerate null settings through ?., falling back to Guid.Empty, false
		/// or 0, and to true for the flags the constructor also defaults to true.
		/// </summary>
		public static ConfigurationSettingsData GetConfigurationSettingsData( this ConfigurationSettings configurationSettings, Configurator configurator = null )
		{
			var configurationSettingsData = new ConfigurationSettingsData();
			configurationSettingsData.TypicalConfiguration = configurationSettings?.TypicalConfiguration?.Guid ?? Guid.Empty;
			configurationSettingsData.Product = configurationSettings?.Product?.Guid ?? Guid.Empty;
			configurationSettingsData.ApplyProductFilter = configurationSettings?.ApplyProductFilter ?? false;
			configurationSettingsData.DesignContext = configurationSettings?.DesignContext?.Guid ?? Guid.Empty;
			configurationSettingsData.ApplyStructureType = configurationSettings?.ApplyStructureType ?? false;
			configurationSettingsData.ActiveStructureTypeGuid = configurationSettings?.ActiveStructure?.Guid ?? Guid.Empty;
			// The ?. short-circuits the whole chain, so null settings give null and then the
			// fallback true; Categories itself is not checked for null.
			configurationSettingsData.ShowAllCategories = configurationSettings?.Categories.ShowAllCategories ?? true;
			configurationSettingsData.ShowEmptyCategories = configurationSettings?.Categories.ShowEmptyCategories ?? true;
			configurationSettingsData.ApplyCategoriesFilter = configurationSettings?.ApplyCategoriesFilter ?? false;
			configurationSettingsData.ApplyDate = configurationSettings?.ApplyDate ?? false;
			configurationSettingsData.ApplyTerms = configurationSettings?.ApplyTerms ?? false;
			configurationSettingsData.ApplyOptionValues = configurationSettings?.ApplyOptionValues ?? false;
			configurationSettingsData.ApplyDesignContext = configurationSettings?.ApplyDesignContext ?? false;
			configurationSettingsData.ProductCategories = configurationSettings?.Categories.ProductCategories.Select( ro => ro.Guid ).ToList();
			// A DateTime becomes text in the current culture, which the load methods parse with
			// DateTime.TryParse, also culture-dependent; the today text is written as is and
			// recognised on load. A null Date gives a null string, which leaves Date unset on
			// load.
			configurationSettingsData.StatusesDate = configurationSettings?.Date?.ToString();
			// Both the filter group Guid and the inline terms are saved; on load the group wins
			// when it is found.
			configurationSettingsData.SelectRevisionsTermsObject = configurationSettings?.SelectRevisionsTermsObject?.Guid ?? Guid.Empty;
			configurationSettingsData.SelectRevisionsTerms = configurationSettings?.SelectRevisionsTerms;
			configurationSettingsData.ProductVersionNumber = configurationSettings?.ProductVersionNumber ?? 0;
			configurationSettingsData.SerialNumberGuid = configurationSettings?.SerialNumber?.Guid ?? Guid.Empty;
			// Falls back to an empty list, so this method does not store null option values.
			configurationSettingsData.OptionValues = configurationSettings?.OptionValues.Select( v => v.Guid ).ToList() ?? new List<Guid>();
			configurationSettingsData.ApplyProductDesignNumber = configurationSettings?.ApplyProductDesignNumber ?? false;
			configurationSettingsData.ApplyProductVersionNumber = configurationSettings?.ApplyProductVersionNumber ?? false;
			configurationSettingsData.ProductDesignNumber = configurationSettings?.ProductDesignNumber ?? 0;
			// Taken from the optional configurator argument, not from the settings.
			configurationSettingsData.ConfiguratorGuid = configurator?.Guid ?? Guid.Empty;
			configurationSettingsData.ApplyStructureVariants = configurationSettings?.ApplyStructureVariants ?? false;
			configurationSettingsData.StructureVariants = configurationSettings?.StructureVariants;
			// Created even for null settings, in which case both of its members end up null.
			configurationSettingsData.CustomCriteriaValueData = new CustomCriteriaValueData();
			configurationSettingsData.ShowDeletedInDesignContextLinks = configurationSettings?.ShowDeletedInDesignContextLinks ?? true;
			configurationSettingsData.CustomCriteriaValueData.CustomCriteriaValues = configurationSettings?.CustomCriteriaValues;
			configurationSettingsData.CustomCriteriaValueData.SelectRevisionsFilterCriteriaValue = configurationSettings?.SelectRevisionsFilterCriteriaValue;

			return configurationSettingsData;
		}
	}
}
