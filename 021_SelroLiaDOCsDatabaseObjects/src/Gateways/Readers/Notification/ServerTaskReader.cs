/*
 * Reads server tasks into a DynamicDataTable named "ServerTask" with 14 columns. The rows come
 * from the query that ServerTasksGateway builds from the settings.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Notification
{
	public sealed class ServerTaskReader : DynamicDataTableReader
	{
		private readonly ServerTaskLoadSettings _settings;

		public ServerTaskReader(ServerTaskLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: base(new DynamicDataTable("ServerTask", 14, null), database, session)
		{
			_settings = settings;
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			// This must equal the column count given to the base constructor; each index i is read
			// as the Fields.ServerTasks value with that number.
			var fieldsCount = 14;

			InitReadActions(fieldsCount);

			for (var i = 0; i < fieldsCount; i++)
			{
				var tasksColumn = (Fields.ServerTasks)i;
				ReadActions.AddField(tasksColumn, i);
			}

			var gateway = new ServerTasksGateway(this);
			var query = gateway.GetTasksQuery(_settings);

			return query;
		}
	}
}
