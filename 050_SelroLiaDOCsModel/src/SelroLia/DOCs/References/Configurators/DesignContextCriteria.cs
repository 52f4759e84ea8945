using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Configurators
{
    public class DesignContextCriteria : SystemCriteria
    {
        internal DesignContextCriteria(ConfigurationCriteriasReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Only the GUID is read; text that is not a GUID gives null without any lookup.
        /// </summary>
        internal override object DeserializeValue(string valueString)
        {
            // Используемые в конфигураторе объекты контекста проектирования позволяют также хранить информация об означении
            // и его даросли, но в последней версии запросы 2.8 она не используется, поэтому десериализуем только GUID
            if (!Guid.TryParse(valueString, out Guid guid))
                return null;

            // WARNING: Синхронный вызов метода вместо Reference.Connection.ReferenceCatalog.DesignContexts[designContextGuid];
            // который может выполнятся очень долго в ситуациях, когда контекст проектирования удален 
            return Reference.Connection.References.DesignContexts.Find(guid);
        }
        internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            // Используемые в конфигураторе объекты контекста проектирования позволяют также хранить информация об означении
            // и его даросли, но в последней версии запросы 2.8 она не используется, поэтому десериализуем только GUID
            if (!Guid.TryParse(valueString, out Guid guid))
                return null;

            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so a blocking caller cannot deadlock here.
            return await Reference.Connection.References.DesignContexts.FindAsync(guid, cancellationToken).ConfigureAwait(false);
        }
        internal override string SerializeValue(object value)
        {
            // Anything that is not a DesignContextObject, null included, is stored as an empty
            // string, which IsSerializedValueValid then rejects.
            DesignContextObject availability = value as DesignContextObject;
            if (availability == null)
                return string.Empty;

            // Используемые в конфигураторе объекты контекста проектирования позволяют также хранить информация об означении
            // и его даросли, но в последней версии запросы 2.8 она не используется, поэтому сохраняем только GUID
            return availability.Guid.ToString();
        }
        internal override bool IsSerializedValueValid(string valueString)
        {
            return Guid.TryParse(valueString, out _);
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            configurationSettings.ApplyDesignContext = apply;
            configurationSettings.DesignContext = value as DesignContextObject;
        }
        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyDesignContext;
            // When no context is set, the main design context is returned, so the result is not
            // null even when nothing was chosen.
            return configurationSettings.DesignContext ?? configurationSettings.Connection.References.DesignContexts.MainContext;
        }
    }
}
