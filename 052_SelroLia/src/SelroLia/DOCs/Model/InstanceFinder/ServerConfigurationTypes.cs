namespace SelroLia.DOCs.Model.InstanceFinder
{
    /// <summary>
    /// Kinds of DOCs servers; each has its own subkey under the product's registry key
    /// (Server, EventService, FileServer, CachingFileServer, FileConversionService).
    /// </summary>
    public enum ServerConfigurationTypes
    {
        ApplicationServer,
        EventsServer,
        FileServer,
        CachingFileServer,
        FileConversionService,

        /// <summary>
        /// The name the instance finder window (047) uses for <see cref="ApplicationServer"/>.
        /// </summary>
        Application = ApplicationServer,

        /// <summary>
        /// The name the instance finder window (047) uses for <see cref="FileServer"/>.
        /// </summary>
        File = FileServer,
    }
}
