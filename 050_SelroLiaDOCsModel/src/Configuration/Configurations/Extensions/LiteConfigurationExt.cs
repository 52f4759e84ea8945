using System;

using SelroLia.DOCs.Model.Configuration.Configurations;

namespace SelroLia.DOCs.Model.Configuration.Configurations.Extensions
{
    /// <summary>
    /// Recognises the default configuration of the lightweight web client by its fixed GUID; a null
    /// configuration is reported as not lite.
    /// </summary>
    public static class LiteConfigurationExt
    {
        /// <summary>
        /// Идентификатор конфигурации по умолчанию облегченного веб-клиента
        /// </summary>
        public static readonly Guid Id = new Guid("10c8e72c-3d29-450a-9f21-791650d2861c");

        /// <summary>
        /// Проверяет, что веб-конфигурация является конфигурацией облегченного веб-клиента по умолчанию
        /// </summary>
        /// <param name="configuration">Веб-конфигурация</param>
        public static bool IsLite(this BaseConfiguration configuration) => configuration != null && configuration.Guid == Id;

    }
}
