/*
 * Maps a client application name to its preview strategy by exact, case-sensitive match.
 */
namespace SelroLia.Model.Technology.ClientContext
{
    public static class ClientStrategyFactory
    {
        public static IFilePreviewClientContext GetClient(string clientName)
        {
            switch(clientName)
            {
                case "SelroLia.DOCs":
                    return new WinFormsClientStrategy();
                case "SelroLia.DOCs.Client":
                    return new WpfClientStrategy();
                // Unknown or null names return null, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
