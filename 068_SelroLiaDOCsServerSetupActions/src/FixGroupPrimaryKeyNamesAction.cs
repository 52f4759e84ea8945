/*
 * Renames group table primary keys whose names differ from the expected PK__ plus table name form.
 * Run first reads every key name, table name and group id from a repository query into a list and
 * closes the reader. It then renames the keys one by one with server-specific SQL. A key is
 * skipped when its name already matches, ignoring case, or when an index with the target name
 * exists; the second case is logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class FixGroupPrimaryKeyNamesAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			string getGroupPrimaryKeyNamesQueryText = Repository.GetQuery(DatabaseServer, "Utilities.GetGroupPrimaryKeyNames", SqlValidatorMode.None);
			var primaryKeys = new List<PrimaryKey>();
			using (var reader = Database.ExecuteReader(getGroupPrimaryKeyNamesQueryText))
			{
				while (reader.Read())
				{
					primaryKeys.Add(new PrimaryKey()
					{
						KeyName = reader.GetString(0),
						TableName = reader.GetString(1),
						GroupId = reader.GetInt32(2),
					});
				}
			}

			for (var index = 0; index < primaryKeys.Count; index++)
			{
				var primaryKey = primaryKeys[index];
				// When the name does not already end with the group id, the name factory appends
				// the id as a suffix suited to this server and version. For example, group 7 on
				// table ABC yields a name built from PK__ABC and 7.
				string expectedIndexName = "PK__" + primaryKey.TableName;
				if (!expectedIndexName.EndsWith(primaryKey.GroupId.ToString(), StringComparison.Ordinal))
				expectedIndexName = DbSystemObjectsNameFactory.PrepareDatabaseEntityNameWithSuffix(DatabaseServer, Database.ServerVersion, expectedIndexName, primaryKey.GroupId.ToString());

				if (string.Equals(primaryKey.KeyName, expectedIndexName, StringComparison.OrdinalIgnoreCase))
				continue;

				if (ItemExistsQuery.ItemExists(expectedIndexName, Database, RDBMSItemType.IsIndex))
				{
					DatabaseAction.ActionLogger.Warn(Strings.Texts.RenameIndexAction_IndexExists, primaryKey.KeyName, expectedIndexName);
					continue;
				}

				// The query text variable is reused here to hold the rename statement.
				switch (DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						{
							getGroupPrimaryKeyNamesQueryText = $"EXEC sp_rename N'{primaryKey.KeyName}', N'{expectedIndexName}', N'OBJECT'";
							break;
						}
					case DatabaseServerType.Oracle:
						{
							// Only the Oracle form passes the names through the Table and
							// Constraint helpers.
							getGroupPrimaryKeyNamesQueryText = string.Format($"ALTER TABLE {Table(primaryKey.TableName)} RENAME CONSTRAINT {Constraint(primaryKey.KeyName)} TO {Constraint(expectedIndexName)}");
							break;
						}
					case DatabaseServerType.PostgreSql:
						{
							getGroupPrimaryKeyNamesQueryText = $"ALTER TABLE {primaryKey.TableName} RENAME CONSTRAINT {primaryKey.KeyName} TO {expectedIndexName}";
							break;
						}
					default:
						throw new InvalidOperationException($"Database.DatabaseServer = {Database.DatabaseServer}");
				}

				Database.ExecuteNonQuery(getGroupPrimaryKeyNamesQueryText);
			}
		}

		public override bool Visible => true;

		public override string Name => Strings.Texts.FixGroupPrimaryKeyNamesAction;
		public override string ActionComment => this.Name;

		/// <summary>
		/// Holds one row read from the query, taken from columns 0, 1 and 2 in that order.
		/// </summary>
		private class PrimaryKey
		{
			public string KeyName;
			public string TableName;
			public int GroupId;
		}
	}
}
