/*
 * Custom criteria whose value is a CustomCriteriaValue stored in the settings' revision-filter
 * slot. Applying it first clears the slot if this criteria's own value is there, then writes the
 * new value. Reading reports the slot when the stored criteria has the same code.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;

namespace SelroLia.DOCs.References.Configurators
{
    public class SelectRevisionsFilterCriteria : CustomCriteria
    {
        internal SelectRevisionsFilterCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            // Clears the slot only when this same criteria object owns the stored value. A value
            // from another criteria stays unless replaced below.
            if (configurationSettings.SelectRevisionsFilterCriteriaValue?.Value?.MasterObject == this)
            {
                //Если уже был задан критерий данной конфигурации, обнулим его для избежания дублирования
                configurationSettings.SelectRevisionsFilterCriteriaValue = null;
            }

            // ApplyTerms takes the flag even when the value is rejected below.
            configurationSettings.ApplyTerms = apply;
            // A value without an inner Value is not stored. If this criteria owned the slot, it
            // stays cleared from above.
            if (value is CustomCriteriaValue customCriteriaValue && customCriteriaValue.Value != null)
            {
                customCriteriaValue.Apply = apply;
                configurationSettings.SelectRevisionsFilterCriteriaValue = customCriteriaValue;
            }
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = false;
            // Matching is by Code, so an equal-coded but different criteria object still returns
            // the stored value. Apply is true only when the stored criteria is this very object
            // and the value's own Apply is set.
            if (!(configurationSettings.SelectRevisionsFilterCriteriaValue?.Value?.MasterObject is CustomCriteria criteriaObject))
                return null;
            if (criteriaObject.Code.Value != Code.Value)
                return null;
            var result = configurationSettings.SelectRevisionsFilterCriteriaValue;
            apply = criteriaObject == this && result.Apply;
            return result;
        }
    }
}
