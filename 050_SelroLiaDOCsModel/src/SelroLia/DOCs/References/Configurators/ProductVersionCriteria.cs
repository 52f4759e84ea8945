/*
 * Criteria whose value is a product version number held as an int. It parses strings, passes ints
 * through and writes the number and its apply flag into configuration settings. A serialized value
 * is valid only if it parses as an int, and the async read wraps the synchronous one.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;

namespace SelroLia.DOCs.References.Configurators
{
    public class ProductVersionCriteria : SystemCriteria
    {
        internal override object DeserializeValue(string valueString)
        {
            // "5" gives a boxed 5, and a non-numeric string gives null.
            return int.TryParse(valueString, out var productVersionNumber) ? (object) productVersionNumber : null;
        }

        internal override ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            return new ValueTask<object>(DeserializeValue(valueString));
        }

        internal override string SerializeValue(object value)
        {
            // int.TryParse uses integer number styles, so " 5" becomes "5". A value that is not a
            // number gives an empty string.
            return value is string valueString && int.TryParse(valueString, out var productVersionNumber) ? productVersionNumber.ToString() : (value is int intValue ? intValue.ToString() : string.Empty);
        }

        internal override bool IsSerializedValueValid(string valueString)
        {
            return int.TryParse(valueString, out var _);
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            // A value that does not parse keeps the previous version number, while the apply flag
            // is still updated.
            if (value is string valueString && int.TryParse(valueString, out var productVersionNumber))
            {
                configurationSettings.ProductVersionNumber = productVersionNumber;
            }
            else if (value is int intValue)
            {
                configurationSettings.ProductVersionNumber = intValue;
            }

            configurationSettings.ApplyProductVersionNumber = apply;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyProductVersionNumber;
            return configurationSettings.ProductVersionNumber;
        }

        internal ProductVersionCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
