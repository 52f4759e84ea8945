using SelroLia.DOCs.Database;

using DbCaches = SelroLia.DOCs.Database.Caches;

using DatabaseObjects = SelroLia.DOCs.DatabaseObjects;
using DOQueries = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects;
using DOUpdateHistory = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет запись в лог изменений в рамках текущей сессии базы данных.
	/// </summary>
	public class AddUpdateHistoryRecordAction : SetupAction
	{
		private readonly DOUpdateHistory.UpdateHistoryRecord _historyRecord;

		/// <summary>
		/// Инициализирует новый экземпляр указанным значением записи журнала обновлений.
		/// </summary>
		/// <param name="historyRecord">Запись на добавление в журнал обновлений.</param>
		public AddUpdateHistoryRecordAction(DOUpdateHistory.UpdateHistoryRecord historyRecord)
		{
			this._historyRecord = historyRecord ?? throw new System.NullReferenceException(nameof(historyRecord));
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			// This writes inside the shared setup session and does not commit, so the record is
			// kept or rolled back together with the rest of the setup.
			if (!DbCaches.TableExistCache.Instance.CheckTableExists(Database, DatabaseObjects.SystemTables.UpdatesHistory))
				return;

			var query = DOQueries.UpdateHistory.InsertUpdateHistoryRecordBuilder.BuildInsertQuery(Database, this._historyRecord);
			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return ServerResources.Strings.Texts.AddUpdateHistoryRecordAction; }
		}
	}
}
