/*
 * Holds a connection and sends import settings to the server's ImportLog call.
 */
using System;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class ImportLogManager
	{
		public ImportLogManager(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection { get; }

		public void ImportLog(ImportLogEventsSettings importLogSettings)
		{
			// This call carries a context built with the Exchange timeout from ConnectionTimeouts.
			Connection.Server.ImportLog(importLogSettings, new ModelCallContext(ConnectionTimeouts.Exchange));
		}
	}
}
