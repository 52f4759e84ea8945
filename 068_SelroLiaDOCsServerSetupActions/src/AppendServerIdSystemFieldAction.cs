using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Log;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет системное поле идентификатора сервера в таблицы объектов справочников.
	/// </summary>
	internal class AppendServerIdSystemFieldAction : SetupAction
	{
		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.AppendServerIdSystemFieldAction; }
		}

		/// <summary>
		/// Значение, указывающее, следует ли отображать это действие
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AppendServerIdSystemFieldAction"/>
		/// </summary>
		public AppendServerIdSystemFieldAction()
		{
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true);

			// All ALTER statements go into one batch, which runs once after the loop. A group
			// whose table is missing is logged as a warning and skipped, and it does not stop the
			// batch.
			Batch batch = new Batch(session.Database);

			foreach (var parameterGroup in parameterGroups)
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
				{
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(parameterGroup, nameof(AppendServerIdSystemFieldAction)));
					continue;
				}

				// The new field is created with a default of "0". Existing rows get server id 0
				// and the column is not indexed.
				parameterGroupsGateway.AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.ServerId, parameterGroup, batch, "0");
			}

			batch.Execute();
		}
	}
}
