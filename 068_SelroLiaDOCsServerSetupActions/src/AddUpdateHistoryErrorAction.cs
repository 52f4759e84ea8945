using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;

using DbCaches = SelroLia.DOCs.Database.Caches;

using DatabaseObjects = SelroLia.DOCs.DatabaseObjects;
using DOQueries = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects;
using DOUpdateHistory = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет запись об ошибке в лог изменений.
	/// </summary>
	public class AddUpdateHistoryErrorAction : SetupAction
	{
		private readonly DOUpdateHistory.UpdateHistoryRecord _historyRecord;

		/// <summary>
		/// Инициализирует новый экземпляр указанным значением записи журнала обновлении.
		/// </summary>
		/// <param name="historyRecord">Запись на добавление в журнал обновлении.</param>
		public AddUpdateHistoryErrorAction(DOUpdateHistory.UpdateHistoryRecord historyRecord)
		{
			// Null is rejected here, when the action is built, but with NullReferenceException
			// rather than ArgumentNullException.
			this._historyRecord = historyRecord ?? throw new System.NullReferenceException(nameof(historyRecord));
		}

		/// <summary>
		/// Метод выполняет действие на сервере в изолированном шлюзе и сессии базы данных.
		/// </summary>
		public override void Run()
		{
			// This uses its own gateway and session instead of the shared setup session. The error
			// record is then committed on its own and is not lost if the failed setup transaction
			// rolls back.
			using (DatabaseGateway gateway = DatabaseGateway.CreateDefaultGateway(false))
			using (DatabaseSession session = new DatabaseSession(gateway))
			{
				DatabaseObjects.SystemTables tableEnum = DatabaseObjects.SystemTables.UpdatesHistory;
				// On a database without the history table, such as a failed fresh install, no
				// record is written and no error is raised.
				if (!DbCaches.TableExistCache.Instance.CheckTableExists(gateway, tableEnum))
					return;

				var batch = DOQueries.UpdateHistory.InsertUpdateHistoryRecordBuilder.BuildInsertQuery(gateway, this._historyRecord);
				batch.ExecuteNonQuery();
				
				session.Commit();
			}
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.AddUpdateHistoryErrorAction; }
		}
	}
}
