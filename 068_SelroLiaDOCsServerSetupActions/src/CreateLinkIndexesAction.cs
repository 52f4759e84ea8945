using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Constraints;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.IndexOnTable;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.ParameterDatabaseRepresentation;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие <see cref="SetupAction"/>, которое создаёт индексы, акселерирующие выборки из таблиц связей.
	/// </summary>
	public class CreateLinkIndexesAction : SetupAction
	{
		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return ServerResources.Strings.Texts.CreateLinkIndexesAction; }
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override bool Visible
		{
			get { return true; }
		}

		/// <summary>
		/// Метод выполняет действие на сервере.
		/// </summary>
		/// <param name="session">Сессия подключения к базе данных.</param>
		protected override void Run(DatabaseSession session)
		{
			// A database without the ParameterGroups table, meaning nothing has been created yet,
			// is skipped silently.
			if (!TableExistCache.Instance.CheckTableExists(Database, SystemTables.ParameterGroups))
				return;

			String sql = Repository.GetQuery(DatabaseServer,
				"Maintenance.CreateLinkIndexes", SqlValidatorMode.None);

			// The command timeout is raised to the long setup value for this query only. FixValue
			// restores it when disposed.
			using (new FixValue<int>(Database, "CommandTimeout", Timeouts.LongSetupOperationTimeout, true))
			{
				// The script is loaded per server type and passed through the preprocessor before
				// it runs.
				new RawQuery(Database, Database.Preprocessor.PreprocessSql(sql), true).ExecuteNonQuery();
			}
		}
	}
}
