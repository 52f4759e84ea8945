/*
 * Server-side session context built from a database method session's database and client session
 * data. It supplies a full-text search term converter that is created from the server
 * configuration on first use.
 */
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching;
using SelroLia.DOCs.FullTextSearch.Infastructure;

namespace SelroLia.DOCs.Server;

internal sealed class ServerSessionContext : SessionContext
{
    private IFullTextSearchTermConverter? _textSearchTermConverter;
    
    public ServerSessionContext(DatabaseMethodSession databaseSession, ClientSessionData clientSession) 
        : base(databaseSession.Database, clientSession)
    {
    }

    /// <summary>
    /// ??= builds the converter on the first call and returns that same instance on later calls for
    /// this context.
    /// </summary>
    public override IFullTextSearchTermConverter GetFullTextSearchTermConverter() =>
        _textSearchTermConverter ??= new FullTextSearchTermConverterFactory(ApplicationServerService.Config).Create(Database, SessionData);
}
