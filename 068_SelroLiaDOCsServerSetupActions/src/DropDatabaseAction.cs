/*
 * Drops one database as a setup step: Run closes the parent's connection, clears connection pools,
 * reconnects only when the database reports being disconnected, then drops it and turns a false
 * result into an InvalidOperationException.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;
	using System.Diagnostics;

	using DatabaseToolkit;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Log;
	using SelroLia.DOCs.Database.Exceptions;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class DropDatabaseAction : SetupAction
	{
		private readonly DatabaseInfo _database;
		/// <summary>
		/// Starts as an empty collection, so the drop always gets a non-null logger set when the
		/// constructor receives null.
		/// </summary>
		private readonly CommonLoggerCollection _executeProcessLoggers = CommonLoggerCollection.CreateEmpty();

		public DropDatabaseAction(DatabaseInfo database, CommonLoggerCollection executeProcessLoggers = null)
		{
			_database           = database;

			if (executeProcessLoggers != null)
				_executeProcessLoggers = executeProcessLoggers;
		}

		public override void Run()
		{
			ActionLogger.Trace("DropDatabaseAction");
			ActionLogger.Trace($"Database name: '{_database.DatabaseName}'");

			// Closing this connection and clearing pools first keeps open or pooled connections
			// from holding the database being dropped.
			Parent.CloseConnection();
			
			_database.Database.ClearAllPools();

			if (_database.Database.Disconnected)
				_database.Reconnect();

			if (!_database.DropDatabase(_executeProcessLoggers))
				throw new InvalidOperationException(string.Format(Strings.Texts.IsNotADatabase, _database.Database.DatabaseName, AppInfo.ProductName));
		}

		public override string ActionComment => string.Format(Strings.Texts.DropDatabase, _database.DatabaseName);
	}
}
