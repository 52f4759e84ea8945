/*
 * Criteria whose value is a product design number held as an int. Strings are parsed and ints pass
 * through unchanged. The async path just wraps the synchronous result, since no lookup is needed.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;

namespace SelroLia.DOCs.References.Configurators
{
    public class ProductDesignNumberCriteria : SystemCriteria
    {
        internal override object DeserializeValue(string valueString)
        {
            // "12" gives a boxed 12, and "12a" or an empty string gives null.
            return int.TryParse(valueString, out var designNumber) ? (object)designNumber : null;
        }

        internal override ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            return new ValueTask<object>(DeserializeValue(valueString));
        }

        internal override string SerializeValue(object value)
        {
            // Accepts a numeric string or an int. "007" becomes "7", and any other value becomes
            // an empty string.
            return value is string valueString && int.TryParse(valueString, out var designNumber) ? designNumber.ToString():(value is int intValue? intValue.ToString():string.Empty);
        }

        /// <summary>
        /// A value that is neither a numeric string nor an int leaves the stored number as it was.
        /// The apply flag is written in every case.
        /// </summary>
        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            if (value is string valueString && int.TryParse(valueString, out var designNumber))
            {
                configurationSettings.ProductDesignNumber = designNumber;
            }
            else if (value is int intValue)
            {
                configurationSettings.ProductDesignNumber = intValue;
            }

            configurationSettings.ApplyProductDesignNumber = apply;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyProductDesignNumber;
            // The number is returned boxed, even when apply is false.
            return configurationSettings.ProductDesignNumber;
        }

        internal ProductDesignNumberCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
