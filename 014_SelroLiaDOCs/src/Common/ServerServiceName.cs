/*
 * Names of the four server services, as constants compiled into every assembly that reads them.
 */
namespace SelroLia.DOCs.Common
{
    public static class ServerServiceName
    {
        public const string ApplicationServer = "T-FLEX DOCs Server";
        public const string FileServer = "T-FLEX DOCs File Server";
        public const string CachingFileServer = "T-FLEX DOCs Caching File Server";
        public const string EventService = "T-FLEX DOCs Event Service";
    }
}
