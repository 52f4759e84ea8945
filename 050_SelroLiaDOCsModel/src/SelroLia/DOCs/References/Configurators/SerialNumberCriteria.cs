/*
 * Criteria whose value is a product instance from the products-instances reference. The value is
 * stored as its GUID string and looked up again when read. The instance is written into the
 * serial-number setting, and whether it applies is derived from that setting being set.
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
    public class SerialNumberCriteria : SystemCriteria
    {
        internal override object DeserializeValue(string valueString)
        {
            if (!Guid.TryParse(valueString, out var guid))
                return null;
            // A GUID with no matching instance gives whatever Find returns.
            return Reference.Connection.References.ProductsInstances.Find(guid);
        }

        internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            if (!Guid.TryParse(valueString, out var guid))
                return null;
            return await Reference.Connection.References.ProductsInstances.FindAsync(guid, cancellationToken).ConfigureAwait(false);
        }

        internal override string SerializeValue(object value)
        {
            // Any reference object serializes by GUID. Applying, however, keeps only a
            // ProductsInstancesReferenceObject.
            return value is ReferenceObject valueReferenceObject ? valueReferenceObject.Guid.ToString() : string.Empty;
        }

        internal override bool IsSerializedValueValid(string valueString)
        {
            return Guid.TryParse(valueString, out var _);
        }

        /// <summary>
        /// The apply argument is ignored. A value of another type clears SerialNumber.
        /// </summary>
        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            configurationSettings.SerialNumber = value as ProductsInstancesReferenceObject;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            // Apply is true exactly when an instance is set.
            apply = !(configurationSettings.SerialNumber is null);
            return configurationSettings.SerialNumber;
        }

        internal SerialNumberCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
