/*
 * For every table registered in ParameterGroups with a non-zero PrivateFolderPrototypeID, renames
 * the column s_OwnerID to the PrivateFolderOwnerId system field name. It first reads the table
 * names. It then keeps only tables that still have the old column and lack the new one. The
 * renames for those tables run together in one batch.
 */
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Переименовывает предыдущее именование поля хранящее OwnerId для таблиц с групповым доступом.
	/// </summary>
	internal class RenameOwnerIdToPrivateFolderOwnerIdFieldAction : SetupAction
	{
		private const string _oldFieldName = "s_OwnerID";

		protected override void Run(DatabaseSession session)
		{
			// ExecuteList reads column 0 of the result, the only field added, which is the table
			// name.
			var tableNames = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database)
				.AddField(ParameterGroups.TableName)
				.WithTerm(ParameterGroups.PrivateFolderPrototypeID, "<>", "0")
				.ExecuteList<string>(0);

			var batch = new Batch(session.Database);

			// Tables that already have the new column are dropped first. Tables without the old
			// column are dropped next. On a repeated run, every table is filtered out and the
			// batch stays empty.
			tableNames
				.Where(tableName => !TableColumnsExistCache.Instance
										   .CheckColumnExists(session.Database, tableName, SystemFields.PrivateFolderOwnerId))
				.Where(tableName => TableColumnsExistCache.Instance.CheckColumnExists(session.Database, tableName, _oldFieldName))
				.ForEach(tableName =>
				{
					batch.AddQuery(new RenameFieldQueryBuilder(tableName, _oldFieldName, SystemFields.PrivateFolderOwnerId.EnumToString(),
															   session.Database)
					{ SkipRenameIfNotExists = true });
				});

			// The batch is executed only when at least one rename was queued.
			if (!batch.IsEmpty)
				batch.Execute();
		}

		public override string ActionComment => Texts.RenameOwnerIdToPrivateFolderOwnerIdFieldAction;
	}
}
