namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// The defaults are consecutive, from 21320 to 21324. These are const, so assemblies that use
    /// them embed the numbers at build time and must be rebuilt after a change.
    /// </summary>
    public static class ServerDefaultPort
    {
        /// <summary>
        /// Порт поиска сервера.
        /// </summary>
        public const int ServiceDiscovery = 21320;

        /// <summary>
        /// Порт сервера приложения (без балансировщика).
        /// </summary>
        public const int ApplicationServer = 21321;

        /// <summary>
        /// Порт файлового сервера.
        /// </summary>
        public const int FileServer = 21322;

        /// <summary>
        /// Порт файлового сервера с кэшированием.
        /// </summary>
        public const int CachingFileServer = 21323;

        /// <summary>
        /// Порт веб-сервиса
        /// </summary>
        public const int WebService = 21324;
    }
}
