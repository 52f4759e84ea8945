/*
 * Holds a server connection and passes export settings on to the server's ExportLog call, with a
 * null call context.
 */
using System;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class ExportLogManager
    {
	    public ExportLogManager(ServerConnection connection)
		{
			// A null connection is rejected here, so ExportLog never has to check Connection
			// itself.
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection { get; }

	    public void ExportLog(ExportLogEventsSettings exportLogSettings)
	    {
			Connection.Server.ExportLog(exportLogSettings, null);
	    }
    }
}
