/*
 * Criteria whose value is a StructureVariantFilterData object, stored as XML through the
 * connection-aware serializer manager. The async read wraps the synchronous one. Reading settings
 * always yields a data object, and applying ignores values of any other type.
 */
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Nomenclature.StructureVariants;

namespace SelroLia.DOCs.References.Configurators
{
    public class StructureVariantCriteria : SystemCriteria
    {
        internal override object DeserializeValue(string valueString)
        {
            return XmlSerializerManager.Deserialize<StructureVariantFilterData>(valueString, Reference.Connection, true);
        }

        internal override ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            return new ValueTask<object>(DeserializeValue(valueString));
        }

        internal override string SerializeValue(object value)
        {
            // A value of another type serializes to an empty string.
            return value is StructureVariantFilterData valueStructure ? XmlSerializerManager.Serialize(valueStructure, Reference.Connection) : string.Empty;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = true;
            // Apply is always true. When no variants are set, a new empty filter object for this
            // connection is returned, and the settings stay unchanged.
            return configurationSettings.StructureVariants ?? new StructureVariantFilterData(Reference.Connection);
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            // A value of another type leaves the stored variants untouched. The apply flag is
            // ignored either way.
            if (!(value is StructureVariantFilterData structureVariantFilterData))
            {
                return;
            }

            configurationSettings.StructureVariants = structureVariantFilterData;
        }

        internal StructureVariantCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
