/*
 * Rebuilds the primary key of a system table from its stored structure. Run reads the structure
 * and, if asked, checks that the table exists. It then asks the structure for the key to build,
 * and if there is one, runs a batch that deletes the current key and creates the new one under the
 * built name and fields.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое обновляет ключ таблицы в базе данных
	/// </summary>
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class AlterSystemTablePrimaryKeyAction : SetupAction
	{
		public AlterSystemTablePrimaryKeyAction(SystemTables table) : this(table.EnumToString())
		{
			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
		}

		public AlterSystemTablePrimaryKeyAction(string table)
		{
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));

			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
			TableName = table;
		}


		/// <summary>
		/// When true, Run also fails if the table cache reports the table as missing; when false,
		/// only a missing structure fails.
		/// </summary>
		public bool CheckTableExistence { get; set; }

		public string TableName { get; private set; }

		public override bool Visible => false;

		public override string ActionComment => string.Format(ServerResources.Strings.Texts.AlterSystemTablePrimaryKeyAction, TableName);

		protected override void Run(DatabaseSession session)
		{
			var tableInfo = TableInfoReader.Read(Database, TableName, _tableCategory);

			// && binds tighter than ||, so the cache lookup runs only when the structure was found
			// and CheckTableExistence is set.
			if (tableInfo == null || CheckTableExistence && !TableExistCache.Instance.CheckTableExists(Database, tableInfo.Name))
			{
				throw new InvalidOperationException(string.Format(ServerResources.Strings.Texts.SystemTableNotFound, tableInfo?.Name ?? TableName));
			}

			var actPK = tableInfo.BuildPrimaryKey(session);
			// A null key means there is nothing to create, and the existing key is left as it is.
			if (actPK == null)
			{
				return;
			}

			var batch = new Batch(Database);
			// The delete uses the structure's PrimaryKey and comes before the create, since a
			// table holds only one primary key.
			batch.AddQuery(new DeletePrimaryKeyQueryBuilder(TableName, tableInfo.PrimaryKey, Database));
			batch.AddQuery(CreatePrimaryKeyQueryBuilder.Create(Database, TableName, actPK.KeyName, actPK.Fields));
			batch.Execute();
		}

		private readonly string _tableCategory;
	}
}
