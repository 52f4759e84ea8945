/*
 * Writes a finish record to the updates history log in a gateway and session of its own, apart
 * from the session passed to other actions, and commits it there. It does nothing when the history
 * table is absent. It takes the initial-version record as its base and picks a create or an update
 * finish from the previous version stored in it.
 */
using System;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;

using DbCaches = SelroLia.DOCs.Database.Caches;
using UpdatesLog = SelroLia.DOCs.Data.Logging.UpdatesLog;

using DatabaseObjects = SelroLia.DOCs.DatabaseObjects;
using DOQueries = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects;
using DOUpdateHistory = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет запись об успешной установке или обновлении в лог изменений.
	/// </summary>
	public class AddUpdateHistorySuccessAction : SetupAction
	{
		/// <summary>
		/// Метод выполняет действие на сервере в изолированном шлюзе и сессии базы данных.
		/// </summary>
		public override void Run()
		{
			using (DatabaseGateway gateway = DatabaseGateway.CreateDefaultGateway(false))
			using (DatabaseSession session = new DatabaseSession(gateway))
			{
				// Returning here leaves the using blocks without reaching Commit, so no record is
				// inserted.
				if (!DbCaches.TableExistCache.Instance.CheckTableExists(gateway, DatabaseObjects.SystemTables.UpdatesHistory))
					return;

				DOUpdateHistory.UpdateHistoryRecord record = DOUpdateHistory.UpdateHistoryRecord.InitilalVersion.Clone();
				// A previous version of "0" marks a new database, so the event is a create finish.
				// Any other value, such as "5", gives an update finish.
				if (record.PrevDBVersion == "0")
					record.EventType = UpdatesLog.UpdatesLogEventType.CreateFinish;
				else
					record.EventType = UpdatesLog.UpdatesLogEventType.UpdateFinish;

				record.EventTime = DateTime.UtcNow;
				record.Comment = record.Comment + ": " + ServerResources.Strings.Texts.SetupSuccess;

				var query = DOQueries.UpdateHistory.InsertUpdateHistoryRecordBuilder.BuildInsertQuery(gateway, record);
				query.ExecuteNonQuery();

				session.Commit();
			}
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return ServerResources.Strings.Texts.AddUpdateHistorySuccessAction; }
		}
	}
}
