/*
 * Criteria whose value is a structure type from the structure-types reference, stored as its GUID
 * string. Its default never ends up null, because an unreadable or unresolved stored default falls
 * back to the base structure type. Reading from settings likewise reports the base type when no
 * active structure is set. Applying with apply false clears the active structure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.References.StructureTypes;

namespace SelroLia.DOCs.References.Configurators
{
	public class StructureTypeCriteria : SystemCriteria
	{
        /// <summary>
        /// Reports that this criteria always yields a non-null default, which the two default-value
        /// methods make hold through their fallback.
        /// </summary>
        public override bool DefaultValueIsNotNull()
        {
            return true;
        }
        
        public override object GetDefaultValue()
        {
            // Example: an empty or non-GUID DefaultValue makes DeserializeValue return null, so
            // the base structure type is returned instead.
            var defaultValue = DeserializeValue(DefaultValue.Value);
            if (defaultValue != null)
            {
                return defaultValue;
            }

            return Reference.Connection.References.StructureTypes.BaseStructureType;
        }
        
        public override async ValueTask<object> GetDefaultValueAsync(CancellationToken cancellationToken)
        {
            // Same fallback as GetDefaultValue, with the lookup awaited.
            var deserializeValue = await DeserializeValueAsync(DefaultValue.Value, cancellationToken).ConfigureAwait(false);
            if (deserializeValue != null)
            {
                return deserializeValue;
            }

            return Reference.Connection.References.StructureTypes.BaseStructureType;
        }

        internal override object DeserializeValue(string valueString)
		{
			if (!Guid.TryParse(valueString, out var guid))
				return null;
			return Reference.Connection.References.StructureTypes.Find(guid);
		}

		internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
		{
			if (!Guid.TryParse(valueString, out var guid))
				return null;
			return await Reference.Connection.References.StructureTypes.FindAsync(guid, cancellationToken).ConfigureAwait(false);
		}

		internal override string SerializeValue(object value)
		{
			return value is StructureTypesReferenceObject valueReferenceObject ? valueReferenceObject.Guid.ToString() : string.Empty;
		}

		internal override bool IsSerializedValueValid(string valueString)
		{
			return Guid.TryParse(valueString, out var _);
		}

		public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
		{
			// The is var pattern always matches, so the result depends only on apply and the cast.
			// With apply true, a structure type is stored and any other value stores null. With
			// apply false, null is stored.
			configurationSettings.ActiveStructure = value as StructureTypesReferenceObject is var referenceObject && apply ? referenceObject : null;
		}

		public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
		{
			apply = true;
			// Apply is always reported as true, and a null active structure is shown as the base
			// type rather than null.
			return configurationSettings.ActiveStructure ?? Reference.Connection.References.StructureTypes.BaseStructureType;
		}

		internal StructureTypeCriteria(ConfigurationCriteriasReference reference) 
			: base(reference)
		{
		}
	}
}
