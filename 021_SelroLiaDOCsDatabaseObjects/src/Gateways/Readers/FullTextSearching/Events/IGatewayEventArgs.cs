namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
    /// <summary>
    /// Аргументы события шлюза. The event bus routes each event by its concrete type, so the
    /// interface carries no members.
    /// </summary>
    public interface IGatewayEventArgs
    {
    }
}
