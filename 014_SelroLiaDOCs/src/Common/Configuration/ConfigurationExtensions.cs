namespace SelroLia.DOCs.Common.Configuration
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// The existing node of that name, or a new one.
        /// </summary>
        public static IConfiguration GetOrCreateNode(this IConfiguration configuration, string key)
        {
            return configuration.GetNode(key) ?? configuration.CreateNode(key);
        }
    }
}
