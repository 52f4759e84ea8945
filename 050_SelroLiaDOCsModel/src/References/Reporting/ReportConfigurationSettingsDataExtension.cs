/*
 * Converts between the live ConfigurationSettings of a server connection and the flat
 * ReportConfigurationSettingsData that ReportConfigurationSettingsData.Serialize and Deserialize
 * write to and read from XML. GetConfigurationSettingsData reduces each referenced object to its
 * Guid and copies flags and numbers. GetConfigurationSettings does the reverse, looking each Guid
 * up in the matching reference of the connection, so it needs a live connection and drops or falls
 * back for objects that no longer resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Reporting
{
    internal static class ReportConfigurationSettingsDataExtension
    {
        /// <summary>
        /// Each lookup result is cast with as, so a Guid that doesn't resolve to an object of the
        /// expected type leaves the matching property null instead of throwing.
        /// </summary>
        internal static ConfigurationSettings GetConfigurationSettings(this ReportConfigurationSettingsData data, ServerConnection connection)
        {
            var typicalConfigurationReferences = connection.ReferenceCatalog.Find(SystemParameterGroups.TypicalConfigurationSettings).CreateReference();
            var productsClassifierReferences = connection.ReferenceCatalog.Find(SystemParameterGroups.ProductsClassifier).CreateReference();
            var structureTypesReference = connection.References.StructureTypes;
            var categoriesReference = new CategoriesReference(connection);
            var designContextsReference = new Model.References.Nomenclature.DesignContextsReference(connection);
            var searchQueryReference = new Model.References.Search.SearchQueryReference(connection);
            var productOptionValuesReference = connection.ReferenceCatalog.Find(SystemParameterGroups.ProductOptionValues).CreateReference();
            var productSerialNumbersReference = connection.References.ProductsInstances;

            var configurationSettings = new ConfigurationSettings(connection, structureTypesReference.BaseStructureType)
            {
                TypicalConfiguration = typicalConfigurationReferences.Find(data.TypicalConfiguration) as Model.References.Nomenclature.TypicalConfigurationSettingsObject,
                Product = productsClassifierReferences.Find(data.Product) as Model.References.Nomenclature.ProductsClassifierReferenceObject,
                DesignContext = designContextsReference.Find(data.DesignContext)
            };

            // Stored filter terms are a fallback: they are applied only when the saved terms
            // object can't be found, so a resolved object wins over the inline collection.
            configurationSettings.SelectRevisionsTermsObject = searchQueryReference.Find(data.SelectRevisionsTermsObject) as Model.References.Search.ReferenceFiltersGroupObject;
            if (configurationSettings.SelectRevisionsTermsObject == null && data.SelectRevisionsTerms != null)
            {
                configurationSettings.SelectRevisionsTerms = data.SelectRevisionsTerms;
            }

            // When the stored structure type Guid doesn't resolve, the base structure type is
            // used, so ActiveStructure is not left null by this step.
            configurationSettings.ActiveStructure = structureTypesReference.Find(data.ActiveStructureTypeGuid) ?? structureTypesReference.BaseStructureType;

            configurationSettings.Categories.ShowAllCategories = data.ShowAllCategories;
            configurationSettings.Categories.ShowEmptyCategories = data.ShowEmptyCategories;
            // Category Guids that no longer resolve are skipped, so the restored list can be
            // shorter than the stored one.
            foreach (var guid in data.ProductCategories)
            {
				CategoriesReferenceObject categoriesReferenceObject = categoriesReference.Find(guid);
				if (categoriesReferenceObject != null)
				{
					configurationSettings.Categories.ProductCategories.Add(categoriesReferenceObject);
				}
            }

            // The date round-trips through its string form: GetConfigurationSettingsData writes
            // Date.ToString(), so a Date holding the today text comes back as that same string and
            // stays symbolic, while a concrete DateTime is parsed back; text that doesn't parse
            // leaves Date unchanged.
            if (Object.Equals(data.StatusesDate, Texts.TodayText))
            {
                configurationSettings.Date = data.StatusesDate;
            }
            else
            {
                if (DateTime.TryParse(data.StatusesDate, out DateTime date))
                {
                    configurationSettings.Date = date;
                }
            }

            configurationSettings.ApplyProductFilter = data.ApplyProductFilter;
            configurationSettings.ApplyCategoriesFilter = data.ApplyCategoriesFilter;
            configurationSettings.ApplyTerms = data.ApplyTerms;
            configurationSettings.ApplyDate = data.ApplyDate;
            // Design context filtering is switched on here whatever the stored ApplyDesignContext
            // says.
            configurationSettings.ApplyDesignContext = true;
            configurationSettings.ApplyOptionValues = data.ApplyOptionValues;
            configurationSettings.ShowDeletedInDesignContextLinks = data.ShowDeletedInDesignContextLinks;

            // Version and design numbers are restored only when the product filter is on and the
            // product resolved; the serial number is looked up whenever the filter is on, even if
            // the product was not found.
            if (data.ApplyProductFilter)
            {
                if (configurationSettings.Product != null)
                {
                    configurationSettings.ProductVersionNumber = data.ProductVersionNumber;
                    configurationSettings.ProductDesignNumber = data.ProductDesignNumber;
                    configurationSettings.ApplyProductDesignNumber = data.ApplyProductDesignNumber;
                    configurationSettings.ApplyProductVersionNumber = data.ApplyProductVersionNumber;
                }

                configurationSettings.SerialNumber = productSerialNumbersReference.Find(data.SerialNumberGuid);
            }

            // All option value Guids are resolved in one call; OfType keeps only product option
            // values and also drops nulls.
            configurationSettings.OptionValues = productOptionValuesReference.Find(data.OptionValues, null).OfType<Model.References.Nomenclature.ProductOptionValuesReferenceObject>().ToList();

            // Custom criteria values are appended to the list the new settings object already
            // holds, not assigned over it.
            if (data.CustomCriteriaValueData != null)
            {
                configurationSettings.CustomCriteriaValues.AddRange(data.CustomCriteriaValueData.CustomCriteriaValues);
                configurationSettings.SelectRevisionsFilterCriteriaValue = data.CustomCriteriaValueData.SelectRevisionsFilterCriteriaValue;
            }

            return configurationSettings;
        }

		/// <summary>
		/// Every access is null-conditional, so a null argument yields defaults: empty Guids, false
		/// Apply flags, zero numbers and true for the three show flags as in the constructor, but
		/// null ProductCategories, StatusesDate and SelectRevisionsTerms.
		/// </summary>
		internal static ReportConfigurationSettingsData GetConfigurationSettingsData(this ConfigurationSettings configurationSettings)
		{
			var contextSettingsData = new ReportConfigurationSettingsData
			{
				TypicalConfiguration = configurationSettings?.TypicalConfiguration?.Guid ?? Guid.Empty,
				Product = configurationSettings?.Product?.Guid ?? Guid.Empty,
				ApplyProductFilter = configurationSettings?.ApplyProductFilter ?? false,
				DesignContext = configurationSettings?.DesignContext?.Guid ?? Guid.Empty,
				ApplyStructureType = configurationSettings?.ApplyStructureType ?? false,
				ActiveStructureTypeGuid = configurationSettings?.ActiveStructure?.Guid ?? Guid.Empty,
				ShowAllCategories = configurationSettings?.Categories.ShowAllCategories ?? true,
				ShowEmptyCategories = configurationSettings?.Categories.ShowEmptyCategories ?? true,
				ShowDeletedInDesignContextLinks = configurationSettings?.ShowDeletedInDesignContextLinks ?? true,
				ApplyCategoriesFilter = configurationSettings?.ApplyCategoriesFilter ?? false,
				ApplyDate = configurationSettings?.ApplyDate ?? false,
				ApplyTerms = configurationSettings?.ApplyTerms ?? false,
				ApplyOptionValues = configurationSettings?.ApplyOptionValues ?? false,
				ApplyDesignContext = configurationSettings?.ApplyDesignContext ?? false,
				ApplyProductDesignNumber = configurationSettings?.ApplyProductDesignNumber ?? false,
				ApplyProductVersionNumber = configurationSettings?.ApplyProductVersionNumber ?? false,
				ProductCategories = configurationSettings?.Categories.ProductCategories.Select(ro => ro.Guid).ToList(),
				StatusesDate = configurationSettings?.Date?.ToString(),
				SelectRevisionsTermsObject = configurationSettings?.SelectRevisionsTermsObject?.Guid ?? Guid.Empty,
				SelectRevisionsTerms = configurationSettings?.SelectRevisionsTerms,
				ProductVersionNumber = configurationSettings?.ProductVersionNumber ?? 0,
				SerialNumberGuid = configurationSettings?.SerialNumber?.Guid ?? Guid.Empty,
				OptionValues = configurationSettings?.OptionValues.Select(v => v.Guid).ToList() ?? new List<Guid>(),
				ProductDesignNumber = configurationSettings?.ProductDesignNumber ?? 0,
				CustomCriteriaValueData = new Model.References.Configurators.Criterias.CustomCriteriaValueData
				{
					CustomCriteriaValues = configurationSettings?.CustomCriteriaValues,
					SelectRevisionsFilterCriteriaValue = configurationSettings?.SelectRevisionsFilterCriteriaValue
				}
			};
			return contextSettingsData;
		}
    }
}
