/*
 * Criteria whose value is an entry of the products classifier. The value is stored as that entry's
 * GUID string and looked up again in the classifier when read. Applying it writes the product and
 * the product-filter flag into configuration settings, and reading them gives both back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Configurators
{
    public class ProductCriteria : SystemCriteria
    {
        internal override object DeserializeValue(string valueString)
        {
            // Text that is not a GUID gives null without any lookup. A valid GUID with no
            // classifier entry gives whatever Find returns.
            if (!Guid.TryParse(valueString, out var guid))
                return null;
            return Reference.Connection.References.ProductsClassifier.Find(guid);
        }

        internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            if (!Guid.TryParse(valueString, out var guid))
                return null;
            return await Reference.Connection.References.ProductsClassifier.FindAsync(guid, cancellationToken).ConfigureAwait(false);
        }

        internal override string SerializeValue(object value)
        {
            // Any value that is not a classifier object serializes to an empty string, which
            // IsSerializedValueValid then rejects.
            return value is ProductsClassifierReferenceObject valueReferenceObject ? valueReferenceObject.Guid.ToString() : string.Empty;
        }

        internal override bool IsSerializedValueValid(string valueString)
        {
            return Guid.TryParse(valueString, out var _);
        }

        /// <summary>
        /// The flag and the product are set independently. A value of another type clears Product
        /// but still stores the flag.
        /// </summary>
        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            configurationSettings.ApplyProductFilter = apply;
            configurationSettings.Product = value as ProductsClassifierReferenceObject;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyProductFilter;
            return configurationSettings.Product;
        }

        internal ProductCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
