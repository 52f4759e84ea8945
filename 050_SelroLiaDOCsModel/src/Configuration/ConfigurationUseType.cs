using SelroLia.DOCs.Model.References;
namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// The values 0 and 1 match the numbering described on ISettingsView.ConfigurationUseType.
    /// </summary>
    public enum ConfigurationUseType
    {
        /// <summary>
        /// Запрещено для текущей конфигурации.
        /// </summary>
        DeniedForConfigurationList,

        /// <summary>
        /// Разрешено только для текущей конфигурации.
        /// </summary>
        AllowedOnlyForConfigurationList
    }
}
