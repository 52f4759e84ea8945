/*
 * Stores a categories filter as a configurator criterion. Its default value is kept as XML,
 * written and read by XmlSerializerManager over the reference's connection. At run time the value
 * moves between the criterion and two parts of a ConfigurationSettings object: its Categories
 * section and its ApplyCategoriesFilter flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Configurators
{
    public class CategoryCriteria : CustomCriteria
    {
        #region Overrided methods

        internal override object DeserializeValue(string valueString)
        {
            return
                XmlSerializerManager.Deserialize<CategoriesFilterData>(valueString, Reference.Connection, true);
        }

        internal override ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            // No asynchronous reader is used; the synchronous result is wrapped in a completed
            // ValueTask.
            return new ValueTask<object>(DeserializeValue(valueString));
        }

        internal override string SerializeValue(object value)
        {
            if (value is CategoriesFilterData categoriesFilterData)
            {
                return XmlSerializerManager.Serialize(categoriesFilterData, Reference.Connection, true, true);
            }

            // Any other type, null included, serializes to an empty string.
            return String.Empty;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyCategoriesFilter;
            return configurationSettings.Categories;
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            // A value of another type leaves the settings untouched, including the apply flag.
            if (!(value is CategoriesFilterData categoriesFilterData))
            {
                return;
            }

            configurationSettings.ApplyCategoriesFilter = apply;
            // The three filter fields are copied into the existing Categories object instead of
            // replacing it.
            configurationSettings.Categories.ShowAllCategories = categoriesFilterData.ShowAllCategories;
            configurationSettings.Categories.ShowEmptyCategories = categoriesFilterData.ShowEmptyCategories;
            configurationSettings.Categories.ProductCategories = categoriesFilterData.ProductCategories;
        }

        #endregion

        #region Construction

        internal CategoryCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }

        #endregion
    }
}
