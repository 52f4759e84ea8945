using SelroLia.DOCs.Model.References;
namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Same shape as ConfigurationUseType, but the list holds users instead of configurations.
    /// </summary>
    public enum SettingsViewAccessType
    {
        /// <summary>
        /// Указанные пользователи запрещены.
        /// </summary>
        DeniedForUsers,

        /// <summary>
        /// Разрешен только для указанных пользователей.
        /// </summary>
        AllowedOnlyForUsers
    }
}
