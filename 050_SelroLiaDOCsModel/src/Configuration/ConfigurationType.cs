namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Client is 0, so an unset field means client configuration.
    /// </summary>
    public enum ConfigurationType
    {
        /// <summary>
        /// Конфигурация клиента.
        /// </summary>
        Client,

        /// <summary>
        /// Конфигурация web.
        /// </summary>
        Web
    }
}
