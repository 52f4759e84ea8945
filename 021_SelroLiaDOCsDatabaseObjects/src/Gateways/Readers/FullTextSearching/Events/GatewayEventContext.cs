/*
 * Holds the database gateway and client session passed to event handlers; the second constructor
 * takes both from an existing gateway.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public class GatewayEventContext : IGatewayEventContext
	{
		public GatewayEventContext(DatabaseGateway database, ClientSessionData session)
		{
			Database = database;
			Session = session;
		}

		public GatewayEventContext(Gateway gateway)
			: this(gateway.Database, gateway.Session)
		{
		}

		public DatabaseGateway Database { get; }

		public ClientSessionData Session { get; }
	}
}
