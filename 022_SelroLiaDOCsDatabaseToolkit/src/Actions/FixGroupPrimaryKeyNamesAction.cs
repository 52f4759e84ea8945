/*
 * Renames primary key constraints on group tables whose current names differ from the names
 * DbSystemObjectsNameFactory builds with the "PK_" prefix. All rows from the
 * "Utilities.GetGroupPrimaryKeyNames" query are read into a list first. Only after that reader is
 * closed does the action run one rename statement per mismatch, in the form the current server
 * type needs.
 */
using Repository = SelroLia.DOCs.Queries.Repository;
using SelroLia.DOCs.Common;
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Database;
	using DatabaseObjects.Gateways;
	using Queries;

	public class FixGroupPrimaryKeyNamesAction : SetupAction
	{
		public FixGroupPrimaryKeyNamesAction() { }

		protected override void Run(DatabaseSession session)
		{
			var query = SelroLia.DOCs.Queries.Repository.GetQuery(Database.DatabaseServer, "Utilities.GetGroupPrimaryKeyNames");

			var primaryKeys = new List<PrimaryKey>();
			// Columns are read by position: 0 is the key name, 1 the table name and 2 the group
			// id.
			using (var dr = Database.ExecuteReader(query))
			{
				while (dr.Read())
				{
					primaryKeys.Add(new PrimaryKey {KeyName = dr.GetString(0), TableName = dr.GetString(1), GroupId = dr.GetInt32(2)});
				}
			}

			for (int i = 0; i < primaryKeys.Count; i++)
			{
				var primaryKey = primaryKeys[i];
				var newKeyName = SelroLia.DOCs.Database.Extensions.DbSystemObjectsNameFactory.PrimaryKey(Database.DatabaseServer, Database.ServerVersion, primaryKey.TableName, primaryKey.GroupId, "PK_");
				// The comparison ignores case, so a name that differs only in letter case is not
				// renamed.
				if (string.Compare(primaryKey.KeyName, newKeyName, true) != 0)
				{
					switch (Database.DatabaseServer)
					{
						case DatabaseServerType.SqlServer:
							query = string.Format("EXEC {0} N'{1}', N'{2}', N'OBJECT'", "sp_rename", primaryKey.KeyName, newKeyName);
							break;
						case DatabaseServerType.Oracle:
							var queryCreator = new QueryCreator(Database);
							query = string.Format("ALTER TABLE {0} RENAME CONSTRAINT {1} TO {2}", queryCreator.Table(primaryKey.TableName), queryCreator.Constraint(primaryKey.KeyName), queryCreator.Constraint(newKeyName));
							break;
						case DatabaseServerType.PostgreSql:
							query = string.Format("ALTER TABLE {0} RENAME CONSTRAINT {1} TO {2}", primaryKey.TableName, primaryKey.KeyName, newKeyName);
							break;
						default:
							// This branch is reached only when a key actually needs renaming, and
							// it then stops the action at that key.
							throw new ApplicationException(string.Format("Database.DatabaseServer = {0}", Database.DatabaseServer));
					}

					Database.ExecuteNonQuery(query);
				}
			}
		}

		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Holds one result row until the reader has been disposed and the renames can run.
		/// </summary>
		class PrimaryKey
		{
			public int GroupId;
			public string KeyName;
			public string TableName;
		}
	}
}
